namespace Branelor.CardioFileIO
{
	//---------------------------------------------------------------------------------------------------
	/// <summary>
	///   Electrode layout. Type of electrode layout for setting a new layout (also used by SetLayoutType).  
	/// </summary>
	//---------------------------------------------------------------------------------------------------
	public enum enLayout
	{
		/// <summary>
		/// Values are explicit and not in declaration order, so members must not be renumbered;
		/// with zero the default is MEA_8x8_100_10, not Undefined, which is 51.
		/// </summary>
		MEA_8x8_100_10 = 0, // MEA layout, 8x8 electrodes, 100 um spacing, 10 um electrode diameter
		MEA_8x8_200_10 = 1, // MEA layout, 8x8 electrodes, 200 um spacing, 10 um electrode diameter
		MEA_8x8_200_30 = 2, // MEA layout, 8x8 electrodes, 200 um spacing, 30 um electrode diameter (MEA54)
		MEA_8x8_1000_30 = 3, // MEA layout, 8x8 electrodes, 1000 um spacing, 30 um electrode diameter
		MEA_6x10_500_10 = 4, // MEA layout, 6x10 electrodes, 500 um spacing, 10 um electrode diameter
		MEA_6x10_500_30 = 5,	// MEA layout, 6x10 electrodes, 500 um spacing, 30 um electrode diameter
		MEA_10x6_100_30 = 6,	// MEA layout, 10x6 electrodes, 100 um spacing, 30 um electrode diameter
		MEA_12x12_30_10 = 7,	// MEA layout, 12x12 electrodes, 30 um spacing, 10 um electrode diameter
		MEA_12x12_100_30 = 8,	// MEA layout, 12x12 electrodes, 100 um spacing, 30 um electrode diameter
		MEA_12x12_200_30 = 9,	// MEA layout, 12x12 electrodes, 200 um spacing, 30 um electrode diameter
		MEA_16x16_30_8 = 10,		// MEA layout, 16x16 electrodes, 30 um spacing, 8 um electrode diameter
		MEA_16x16_60_10 = 11,		// MEA layout, 16x16 electrodes, 60 um spacing, 10 um electrode diameter
		MEA_16x16_100_30 = 12,	// MEA layout, 16x16 electrodes, 100 um spacing, 30 um electrode diameter
		MEA_16x16_200_30 = 13,
		/// <summary>
		/// These two take 34 and 35 even though they sit between 13 and 14, so value order does not
		/// follow declaration order.
		/// </summary>
		EcoFlexMEA_2x10plus4_300_80 = 34,	// EcoFlex MEA layout, 2x10+4 electrodes, 300 um spacing, 80 um electrode diameter
		EcoFlexMEA_2x10plus4_300_80_x2 = 35,	// EcoFlex MEA layout, 2x(10+4) electrodes, 300 um spacing inside one group, 80 um electrode diameter
		EcoFlexMEA_6x6_300_50 = 14,
		EcoFlexMEA_6x6_300_50_x2 = 15,
		EcoFlexMEA_12x12_2700_100 = 16,
		FlexMEA_6x6_300_30 = 17,
		FlexMEA_6x6_300_30_x2 = 18,
		FlexMEA72_750_100 = 19,
		MEA_6Well_60MEA_200_30 = 20,
		MEA_6Well_256MEA_200_30 = 21,
		MEA_9Well_256MEA_300_30 = 22,
		EcoMEA_8x8_700_100 = 23,
		SquareMEA_8x8_200_50 = 24,
		Qwane_MEA_6x10_400_70 = 25,
		Qwane_MEA_6x10_500_75 = 26,
		Qwane_MEA_6x10_600_80 = 27,
		MEA_2x5x6_30_500_10 = 42,
		MEA_2x5x6_30_150_10 = 43,
		MEA_3D_8x8_100_12_40 = 45,
		MEA_3D_8x8_200_12_50 = 46,
		MEA_3D_8x8_200_12_80 = 47,
		MEA_3D_8x8_250_12_100 = 48,
		MEA_3D_12x12_250_12_100 = 49,
		MEA_6well_120MEA_200_30 = 50,
		/// <summary>
		/// Undefined and Custom come after 50, so any check such as "value below Undefined" would
		/// also include the 51-and-below layouts listed further down.
		/// </summary>
		Undefined = 51,
		Custom = 52,
		/// <summary>
		/// The values 28 to 33 and 36 to 41 are the MEA2100 variants listed below, and 44 is here,
		/// so the full range 0 to 52 is covered once; a new layout must take 53 or higher.
		/// </summary>
		MEA_12x10_1500_1000_30 = 44,
		MEA_16x16_30_8_MEA2100_v2 = 28,
		MEA_16x16_60_10_MEA2100_v2 = 29,
		MEA_16x16_100_30_MEA2100_v2 = 30,
		MEA_16x16_200_30_MEA2100_v2 = 31,
		MEA_6Well_256MEA_200_30_MEA2100_v2 = 32,
		MEA_9Well_256MEA_300_30_MEA2100_v2 = 33,
		MEA_16x16_30_8_MEA2100_v3_6w = 36,
		MEA_16x16_60_10_MEA2100_v3_6w = 37,
		MEA_16x16_100_30_MEA2100_v3_6w = 38,
		MEA_16x16_200_30_MEA2100_v3_6w = 39,
		MEA_6Well_256MEA_200_30_MEA2100_v3_6w = 40,
		MEA_9Well_256MEA_300_30_MEA2100_v3_6w = 41
	};
}
