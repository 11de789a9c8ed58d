using System.Collections.Specialized;
using System.Linq;
using Xceed.Wpf.Toolkit;

namespace ElmeTia.View
{
    /// <summary>
    /// The device setup wizard. A page whose NextPage the XAML leaves unset gets the page after it,
    /// so the setup view's Next handler can read where Next leads (its "SelectNetworkPage" check).
    /// </summary>
    public class SetupWizard : Wizard
    {
        protected override void OnItemsChanged(NotifyCollectionChangedEventArgs e)
        {
            base.OnItemsChanged(e);

            var pages = Items.OfType<WizardPage>().ToList();
            for (int i = 0; i + 1 < pages.Count; i++)
            {
                if (pages[i].NextPage == null)
                {
                    // SetCurrentValue keeps a NextPage binding that has not resolved yet.
                    pages[i].SetCurrentValue(WizardPage.NextPageProperty, pages[i + 1]);
                }
            }
        }
    }
}
