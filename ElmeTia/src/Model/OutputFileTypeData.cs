/*
 * Pairs a display description with a file extension and never changes them after construction;
 * Empty stands for "None" with an empty extension. Equality requires the exact same type and equal
 * strings in both fields. ToString shows the description.
 */
namespace ElmeTia.Model
{
	public class OutputFileTypeData
	{
		public static OutputFileTypeData Empty = new OutputFileTypeData("None", string.Empty);

		public string Description { get; private set; }

		public string Extension { get; private set; }

		public OutputFileTypeData(string description, string extension)
		{
			Description = description;
			Extension = extension;
		}

		public override bool Equals(object other)
		{
			if (other == null || GetType() != other.GetType())
			{
				return false;
			}
			OutputFileTypeData outputFileTypeData = other as OutputFileTypeData;
			return Description == outputFileTypeData.Description && Extension == outputFileTypeData.Extension;
		}

		public override string ToString()
		{
			return Description;
		}

		public override int GetHashCode()
		{
			// Equal objects share Description, so hashing only that field stays consistent with
			// Equals; a null Description makes this throw.
			return Description.GetHashCode();
		}

		public OutputFileTypeData Clone()
		{
			return new OutputFileTypeData(Description, Extension);
		}
	}
}
