/*
 * Lists MEA connector types with fixed numeric values; the members are not declared in numeric
 * order.
 */
namespace Branelor.CardioFileIO
{
	//-------------------------------------------------------------------------------------------------
	/// <summary>
	///   MEA connector type used by current hardware.
	/// </summary>
	//-------------------------------------------------------------------------------------------------
	public enum enMEAConnector
	{
		/// <summary>
		/// Zero is the value an unset field of this type holds.
		/// </summary>
		Undefined = 0,
		BRANELOR_Standard_68pin = 1,
		MEA2100_HS60 = 2,
		MEA2100_HS2x60 = 3,
		MEA2100_HS120 = 4,
		MEA2100_HS256_v2 = 10,
		MEA2100_HS256_v3_6w = 12,
		USB_MEA64_integrated = 5,
		USB_MEA256_integrated = 6,
		BRANELOR_Standard_37pin = 7,
		ME2100_HS32 = 8,
		ME2100_HS32_v2 = 14,
		ME2100_uPA32 = 11,
		MEA2100_Mini_HS60 = 9,
		MEA2100_Mini_HS60_v2 = 13,
		MEA2100_Mini_HS120 = 15,
		/// <summary>
		/// None sits at 1000, apart from the other members' 0 to 15 range.
		/// </summary>
		None = 1000
	}
}
