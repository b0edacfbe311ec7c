namespace Branelor.CardioFileIO
{
	//-------------------------------------------------------------------------------------------------
	/// <summary>
	///   Setting for the reference electrode switch of ME2100 HS32 and the dummy 2100-uPA32H headstage.
	/// </summary>
	//-------------------------------------------------------------------------------------------------
	public enum enMe2100Hs32ReferenceElectrodeSwitch
	{
		/// <summary>
		/// No explicit values, so Off is 0 and Ref32 is 4; reordering or inserting members changes
		/// the stored numbers.
		/// </summary>
		Off,
		Ref8,
		Ref16,
		Ref24,
		Ref32
	}
}
