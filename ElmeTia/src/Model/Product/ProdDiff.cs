/*
 * Decides whether the product may use a component type by mapping some interface types to the
 * product features they need and asking the native interop layer about those features.
 */
using System;
using System.Linq;
using System.Collections.Generic;

using ElmeTia.Model.Interop;
using ElmeTia.Model.Happy;
using ElmeTia.Utilities;

namespace ElmeTia.Model.Product
{
	public class ProdDiff : IProdDiff
	{
		private readonly INativeInteropInterface interopInterface;
		private readonly Dictionary<Type, ProductFeature[]> componentFeatureMap;

		public ProdDiff(INativeInteropInterface interopInterface)
		{
			this.interopInterface = interopInterface;
			componentFeatureMap = new Dictionary<Type, ProductFeature[]>
			{
				{ typeof(IDevicePullRequestHandler), new [] {ProductFeature.FEATURE_EMBROIDERY_CONNECT_DESIGN_QUEUE } },
				{ typeof(IDesignQueue), new [] {ProductFeature.FEATURE_EMBROIDERY_CONNECT_DESIGN_QUEUE } },
				{ typeof(IHappyMachineManager), new [] {ProductFeature.FEATURE_HAPPYLAN_DESIGN_TRANSFER } },
				{ typeof(IHappyMachineDiscoverer), new [] {ProductFeature.FEATURE_HAPPYLAN_DESIGN_TRANSFER } },
				{ typeof(IHappyMachineUploader), new [] {ProductFeature.FEATURE_HAPPYLAN_DESIGN_TRANSFER } },
			};
		}

		public bool ProductSupportsType(Type type)
		{
			// A type absent from the map is always supported. A mapped type needs any one of its
			// features, checked in order and stopping at the first true.
			return !componentFeatureMap.ContainsKey(type) || componentFeatureMap[type].Any(feature => HasFeature(feature));
		}

		public bool HasFeature(ProductFeature featureId)
		{
			try
			{
				return interopInterface.HasFeature(featureId);
            }
            catch (InteropException e)
			{
				// A failed query shows an error box and counts as unsupported; the interop layer
				// caches only successful answers, so a later query retries.
				MessageBox.ShowError(e.Message);
				return false;
			}
		}
	}
}
