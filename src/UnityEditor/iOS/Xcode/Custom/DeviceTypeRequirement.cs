using System;

namespace UnityEditor.iOS.Xcode.Custom
{
	/// <summary>
	/// Device type requirements for assets referenced by PBXGroup.
	/// </summary>
	/// <see cref="GroupAssetsRequirement"/>
	/// <seealso cref="PBXGroup.GroupAssetsRequirement"/>
	internal class DeviceTypeRequirement
	{
		/// <summary>
		/// Key is the attribute name and the other fields are its allowed values. These strings
		/// match Xcode asset catalog attribute names, so changing one breaks the match with Xcode.
		/// </summary>
		public static readonly string Key = "idiom";

		/// <summary>
		/// Any is a real value here, unlike the other requirement classes, where Any is
		/// string.Empty.
		/// </summary>
		public static readonly string Any = "universal";
		public static readonly string iPhone = "iphone";
		public static readonly string iPad = "ipad";
		public static readonly string Mac = "mac";
		public static readonly string iWatch = "watch";
	}

	/// <summary>
	/// Memory requirements for assets referenced by PBXGroup.
	/// </summary>
	/// <see cref="GroupAssetsRequirement"/>
	/// <seealso cref="PBXGroup.GroupAssetsRequirement"/>
	internal class MemoryRequirement
	{
		public static readonly string Key = "memory";

		public static readonly string Any = string.Empty;
		/// <summary>
		/// The memory values keep their unit suffix as written.
		/// </summary>
		public static readonly string Mem1GB = "1GB";
		public static readonly string Mem2GB = "2GB";
	}

	/// <summary>
	/// Graphics requirements for assets referenced by PBXGroup.
	/// </summary>
	/// <see cref="GroupAssetsRequirement"/>
	/// <seealso cref="PBXGroup.GroupAssetsRequirement"/>
	internal class GraphicsRequirement
	{
		/// <summary>
		/// Values name Metal feature set families, written in lowercase.
		/// </summary>
		public static readonly string Key = "graphics-feature-set";

		public static readonly string Any = string.Empty;
		public static readonly string Metal1v2 = "metal1v2";
		public static readonly string Metal2v2 = "metal2v2";
	}

	/// <summary>
	/// Device type requirements for assets referenced by PBXGroup.
	/// </summary>
	/// <see cref="GroupAssetsRequirement"/>
	/// <seealso cref="PBXGroup.GroupAssetsRequirement"/>
	internal class SizeClassRequirement
	{
		/// <summary>
		/// Size classes use separate height and width keys that share one set of values.
		/// </summary>
		public static readonly string HeightKey = "height-class";
		public static readonly string WidthKey = "width-class";

		public static readonly string Any = string.Empty;
		public static readonly string Compact = "compact";
		public static readonly string Regular = "regular";
	}

	/// <summary>
	/// Scale requirements for assets referenced by PBXGroup.
	/// </summary>
	/// <see cref="GroupAssetsRequirement"/>
	/// <seealso cref="PBXGroup.GroupAssetsRequirement"/>
	internal class ScaleRequirement
	{
		/// <summary>
		/// Scale values are the pixel-density multipliers written with an x suffix.
		/// </summary>
		public static readonly string Key = "scale";

		public static readonly string Any = string.Empty;
		public static readonly string X1 = "1x";
		public static readonly string X2 = "2x";
		public static readonly string X3 = "3x";
	}
}
