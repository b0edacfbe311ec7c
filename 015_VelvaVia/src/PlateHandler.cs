/*
 * Tracks and drives the plate clamp, clamp lock, tactile switch, multiplexer and plate layout of a
 * multiwell device for two data source kinds, MultiwellMEA and MultiwellSysavik; without a
 * MultiwellDataSource the plate layout stays Undefined. Initialize must run first: it fetches the
 * device and headstage index from the data source and creates the clamp callback object (Sysavik)
 * or the tactile switch bus (MEA). Open and Closed reports arriving through SetClampState, the
 * headstage callback or ReadPlateLayout go through OnPlateEjected or OnPlateInserted, which reset
 * or reload Plate and, unless notification is off, raise EvtClampState. Insertion reads the plate
 * type from the device, or uses a layout armed by SetPlateLayout, and sets the channel offset for
 * multiplex plates. lastClampState and lastSwitchState suppress repeated reports of one state.
 */
using System;
using Branelor.Usb;
using GalmeNex;

namespace VelvaVia
{
	/// <summary>
	/// Holds the device handles, the headstage index and the last reported clamp and switch states.
	/// deviceAccess is taken only around some device calls; the clamp, lock, mux and plate type
	/// queries call the device without it.
	/// </summary>
	public class PlateHandler : IDisposable, IPlateHandler
	{
		/// <summary>
		/// Numeric values are not the raw device codes: ToClampState(int) maps raw 0 to Closed and
		/// raw 1 to Open, so a raw code must not be cast straight to this type.
		/// </summary>
		public enum enClampState
		{
			Open = 0,
			Closed = 1,
			Moving = 2,
			Unknown = 3
		}

		/// <summary>
		/// Raw lock codes 0 and 1 match Locked and Unlocked; any other code, including the -1
		/// GetLockState starts with, becomes Unknown.
		/// </summary>
		public enum enLockState
		{
			Locked = 0,
			Unlocked = 1,
			Unknown = 2
		}

		/// <summary>
		/// Values differ from raw switch codes: raw 0 becomes NotPressed (2), raw 2 becomes
		/// InsertPressed (0), and only EjectPressed shares its number 1, so use ToSwitchState
		/// rather than a cast.
		/// </summary>
		public enum enTactileSwitchState
		{
			NotPressed = 2,
			InsertPressed = 0,
			EjectPressed = 1,
			Unknown = 3
		}

		/// <summary>
		/// Starts with an Undefined plate and both last states at Unknown, so the first Open,
		/// Closed, Moving or pressed report counts as a change; no device is bound until
		/// Initialize.
		/// </summary>
		public PlateHandler(VelvaVia xpress)
		{
			VelvaVia = xpress;
			Plate = new InfoPlate();
			Plate.Initialize(InfoPlate.enPlateLayout.Undefined);
			PlateSupportInfo = new PlateSupportInfo();
			lastClampState = enClampState.Unknown;
			lastSwitchState = enTactileSwitchState.Unknown;
		}

		public VelvaVia VelvaVia { get; }

		public InfoPlate Plate { get; }
		public PlateSupportInfo PlateSupportInfo { get; }

		/// <summary>
		/// Raised only from the headstage callback on OPEN, just before OnPlateEjected resets the
		/// plate and raises EvtClampState.
		/// </summary>
		public event EventHandler EvtPlateEjected;
		public event EventHandler<ClampStateEventArgs> EvtClampState;
		public event EventHandler<TactileSwitchStateEventArgs> EvtTactileSwitchState;
		/// <summary>
		/// Raised by GetPlateLayout when no plate type read translates within one second or a
		/// device read throws.
		/// </summary>
		public event EventHandler<UnidentifiedPlateEventArgs> EvtUnidentifiedPlate;

		/// <summary>
		/// Serializes device calls between Initialize, ReadPlateLayout, SetLockState, SetLEDPattern
		/// and the touch pad and offset methods.
		/// </summary>
		private readonly object deviceAccess = new object();

		/// <summary>
		/// Can be called again after the data source changes: it refetches the device and headstage
		/// index each time and returns true on every path.
		/// </summary>
		public bool Initialize()
		{
			if (VelvaVia?.DataSource is MultiwellDataSource mwDataSource)
			{
				lock (deviceAccess)
				{
					// deviceChanged holds whether the newly fetched device equals the stored one,
					// compared before device is overwritten.
					var deviceChanged = Equals(mwDataSource.GetDevice(), device);
					device = mwDataSource.GetDevice();
					headstageID = mwDataSource.GetMeaVirtualDeviceOrScuHeadstageConnectorIndex();

					if (device != null)
					{
						if (mwDataSource.Settings.SelectedDataSource ==
						    DataSourceSettings.enDataSource.MultiwellSysavik)
						{
							// A new callback object is created and subscribed when none exists or
							// when the fetched device differs from the stored one; fetching the
							// same device again keeps the existing subscription.
							if (multiwellCallbackFunctionNet == null || !deviceChanged)
							{
								multiwellCallbackFunctionNet = new CMultiwellCallbackFunctionNet(device);
								multiwellCallbackFunctionNet.GetPlateClampStateByHeadstageEvent +=
									OnPlateClampStateByHeadstageEvent;
							}
						}
					}

					// The switch bus exists only for MultiwellMEA and is null for every other
					// source, which SetLEDPattern checks before writing.
					tactSwitch = mwDataSource.Settings.SelectedDataSource ==
					             DataSourceSettings.enDataSource.MultiwellMEA
						? new CBranelorBus_SensorNet(device)
						: null;
				}
			}
			else
			{
				// Without a multiwell data source there is no device, so the plate is reset to
				// Undefined.
				Plate.Initialize(InfoPlate.enPlateLayout.Undefined);
			}

			return true;
		}

		/// <summary>
		/// Acts only for MultiwellSysavik, under deviceAccess. withNotification picks between the
		/// variants that raise EvtClampState and the silent ones; powerDown reaches only the silent
		/// insert path, where it ends up in the EvtUnidentifiedPlate arguments.
		/// </summary>
		public void ReadPlateLayout(bool withNotification, bool powerDown = false)
		{
			if (VelvaVia?.DataSource is MultiwellDataSource mwDataSource)
			{
				if (mwDataSource.Settings?.SelectedDataSource == DataSourceSettings.enDataSource.MultiwellSysavik)
				{
					lock (deviceAccess)
					{
						// GetPlateClampStateByHeadstage returns Closed without a device query
						// whenever Sysavik is selected, which this branch has already checked, so
						// the Closed case is the one taken; Moving and Unknown would do nothing.
						lastClampState = GetPlateClampStateByHeadstage();
						switch (lastClampState)
						{
							case enClampState.Closed:
								if (withNotification)
									OnPlateInserted();
								else
									OnPlateInsertedWithoutNotification(powerDown);
								break;

							case enClampState.Open:
								if (withNotification)
									OnPlateEjected();
								else
									OnPlateEjectedWithoutNotification();
								break;
						}
					}
				}
			}
		}

		/// <summary>
		/// For Sysavik the clamp is reported Closed without asking the device. For other sources
		/// multiwellCallbackFunctionNet is queried with the stored headstage index, and
		/// ToClampState throws on codes other than CLOSED, OPEN and UNKNOWN.
		/// </summary>
		private enClampState GetPlateClampStateByHeadstage()
		{
			if (VelvaVia?.DataSource?.Settings != null)
			{
				if (VelvaVia.DataSource.Settings.SelectedDataSource ==
				    DataSourceSettings.enDataSource.MultiwellSysavik)
				{
					return enClampState.Closed;
				}
			}

			return ToClampState(multiwellCallbackFunctionNet.GetPlateClampStateByHeadstage(
				(uint) headstageID));
		}


		/// <summary>
		/// Handles clamp pushes from the callback object; ignored while Sysavik is selected and for
		/// any headstage other than headstageID. lastClampState is set before the switch, so an
		/// UNKNOWN push records Unknown without raising events, while an unmapped code makes
		/// ToClampState throw before anything changes.
		/// </summary>
		private void OnPlateClampStateByHeadstageEvent(uint headstage, PlateClampEnumNet plateClampState)
		{
			if (VelvaVia?.DataSource?.Settings != null)
			{
				if (VelvaVia.DataSource.Settings.SelectedDataSource ==
				    DataSourceSettings.enDataSource.MultiwellSysavik)
				{
					return;
				}
			}

			if (headstage != headstageID)
			{
				return;
			}

			lastClampState = ToClampState(plateClampState);

			switch (plateClampState)
			{
				case PlateClampEnumNet.CLOSED:
					OnPlateInserted();
					break;
				case PlateClampEnumNet.OPEN:
					// EvtPlateEjected fires before the plate is reset, so its handlers still see
					// the previous layout; EvtClampState follows after the reset.
					EvtPlateEjected?.Invoke(this, EventArgs.Empty);
					OnPlateEjected();
					break;

				default:
					break;
			}
		}

		/// <summary>
		/// Detaches the clamp handler from the callback object and does nothing when there is none.
		/// Dispose does not call this, so it has to be called on its own.
		/// </summary>
		public void Finish()
		{
			if (multiwellCallbackFunctionNet != null)
			{
				// unregister for event
				multiwellCallbackFunctionNet.GetPlateClampStateByHeadstageEvent -=
					OnPlateClampStateByHeadstageEvent;
			}
		}

		/// <summary>
		/// For MultiwellMEA the clamp moves only when GetLockState reads Unlocked, so Locked or an
		/// Unknown read leaves it shut, and no event is raised on this path. A connected stimulator
		/// is stopped before opening. For other sources the eject is done in software only and
		/// raises Open.
		/// </summary>
		public void EjectPlate()
		{
			if (VelvaVia.DataSource.Settings.SelectedDataSource == DataSourceSettings.enDataSource.MultiwellMEA)
			{
				if (GetLockState() == enLockState.Unlocked)
				{
					if ((VelvaVia.Stimulator != null) && VelvaVia.Stimulator.IsConnected)
						VelvaVia.Stimulator.Stop();

					// Only an Open read skips the command; Moving and Unknown reads still send
					// OpenPlateClamp.
					if (GetClampState() != enClampState.Open)
						device.OpenPlateClamp();
				}
			}
			else
			{
				OnPlateEjected();
			}
		}

		/// <summary>
		/// Mirrors EjectPlate: for MEA it closes the clamp only when Unlocked and not already
		/// Closed, without stopping the stimulator or raising events; other sources run the
		/// software insert, which reloads the layout and raises Closed.
		/// </summary>
		public void InsertPlate()
		{
			if (VelvaVia.DataSource.Settings.SelectedDataSource == DataSourceSettings.enDataSource.MultiwellMEA)
			{
				if (GetLockState() == enLockState.Unlocked && GetClampState() != enClampState.Closed)
				{
					device.ClosePlateClamp();
				}
			}
			else
			{
				OnPlateInserted();
			}
		}

		/// <summary>
		/// Stops a connected stimulator before announcing Moving, the same step EjectPlate takes
		/// before opening.
		/// </summary>
		private void OnPlateMoving()
		{
			if ((VelvaVia.Stimulator != null) && VelvaVia.Stimulator.IsConnected)
				VelvaVia.Stimulator.Stop();
			EvtClampState?.Invoke(this, new ClampStateEventArgs(DateTime.Now.Ticks, enClampState.Moving,
				"Plate moving"));
		}

		/// <summary>
		/// The plate is reset to Undefined before EvtClampState, so handlers of the Open event
		/// already see no layout.
		/// </summary>
		private void OnPlateEjected()
		{
			OnPlateEjectedWithoutNotification();

			EvtClampState?.Invoke(this, new ClampStateEventArgs(DateTime.Now.Ticks, enClampState.Open,
				"Plate ejected"));
		}

		private void OnPlateEjectedWithoutNotification()
		{
			Plate.Initialize(InfoPlate.enPlateLayout.Undefined);
		}

		/// <summary>
		/// Layout and channel offset are set before Closed is raised, so handlers see the new
		/// plate.
		/// </summary>
		private void OnPlateInserted()
		{
			OnPlateInsertedWithoutNotification();

			EvtClampState?.Invoke(this, new ClampStateEventArgs(DateTime.Now.Ticks, enClampState.Closed,
				"Plate inserted"));
		}

		/// <summary>
		/// Takes the layout from the one-shot override armed by SetPlateLayout, or else from
		/// GetPlateLayout, which may block for up to one second and raise EvtUnidentifiedPlate. The
		/// flag is cleared as it is used, so only one insertion takes the override.
		/// </summary>
		private void OnPlateInsertedWithoutNotification(bool powerDown = false)
		{
			if (VelvaVia.DataSource is MultiwellDataSource mwDataSource)
			{
				InfoPlate.enPlateLayout plateLayout;
				if (overrideNextLayout)
				{
					overrideNextLayout = false;
					plateLayout = overrideLayout;
					layoutFromOverride = true;
				}
				else
				{
					var layout = GetPlateLayout(true, powerDown);
					plateLayout = layout;
					layoutFromOverride = false;
				}

				Plate.Initialize(plateLayout);

				// A multiplex plate shifts channel numbers by 288 per mux selection read from the
				// device, e.g. mux 2 gives offset 576; every other plate uses offset 0.
				if (Plate.IsMultiplexPlate())
				{
					var plateMux = GetPlateMux();

					mwDataSource.SetChannelNumberOffset(plateMux * 288);
				}
				else
				{
					mwDataSource.SetChannelNumberOffset(0);
				}
			}
			else
			{
				Plate.Initialize(InfoPlate.enPlateLayout.Undefined);
			}
		}

		/// <summary>
		/// Does nothing unless connected to a MultiwellDataSource. The override is armed first,
		/// then the plate type is checked against the layout and written to the device. On MEA the
		/// armed layout waits for the next insertion, while on Sysavik OnPlateInserted runs at the
		/// end and consumes it.
		/// </summary>
		public void SetPlateLayout(InfoPlate.enPlateLayout layout, int plateType)
		{
			if (VelvaVia.IsConnected)
			{
				if (VelvaVia.DataSource is MultiwellDataSource mwDataSource)
				{
					// store information about the currently inserted plate
					overrideNextLayout = true;
					overrideLayout = layout;

					try
					{
						switch (VelvaVia.DataSource.Settings.SelectedDataSource)
						{
							case DataSourceSettings.enDataSource.MultiwellMEA:

								// No_Plate passes this name check but makes TranslatePlateType
								// throw ArgumentOutOfRangeException, which the catch below handles
								// like any other failure.
								if (Enum.IsDefined(typeof(InfoPlate.MultiwellPlateTypeEnum), (uint) plateType))
								{
									// Example: type Plate_24W700_100PBB_060 with layout
									// Plate_24W700_100PBB passes, since both PBB type values
									// translate to that layout.
									if (layout == TranslatePlateType((InfoPlate.MultiwellPlateTypeEnum) plateType))
									{
										device.SetPlateType((uint) headstageID, (uint) plateType);
										PlateSupportInfo.PlateType = plateType;
									}
									else
									{
										// throw exception if the combination plate type and plate layout don't fit together.
										throw new ArgumentException("Invalid combination", "layout, plateType");
									}
								}
								else
								{
									// throw exception if plate type is out of allowed range.
									throw new ArgumentOutOfRangeException("plateType", plateType,
										"Invalid enum value");
								}

								break;

							// The check depends on the adapter kind GetPlateLayout last stored in
							// PlateSupportInfo. When it is NoIncub8 neither branch matches:
							// nothing is validated or written, nothing is thrown, and the override
							// stays armed.
							case DataSourceSettings.enDataSource.MultiwellSysavik:

								// With native Incub8 plates, a 96-well special layout is also accepted
								// for a type that translates to the matching 24-well layout.
								// Otherwise the layout has to equal the translated type exactly.
								if (PlateSupportInfo.Incub8Adapter ==
								    PlateSupportInfo.enIncub8Adapter.Incub8Native)
								{
									if (Enum.IsDefined(typeof(InfoPlate.SysavikPlateTypeEnum), (uint) plateType))
									{
										// Example: a type translating to Plate_ICB8_24_SG is
										// accepted with layout Plate_ICB8_96_SG or
										// Plate_ICB8_24_SG, while a type translating to
										// Plate_ICB8_96W700_100FRA is accepted only with that same
										// layout.
										if ((layout == InfoPlate.enPlateLayout.Plate_ICB8_96_Dummy &&
										     TranslatePlateType((InfoPlate.SysavikPlateTypeEnum) plateType) ==
										     InfoPlate.enPlateLayout.Plate_ICB8_24_Dummy) ||
										    (layout == InfoPlate.enPlateLayout.Plate_ICB8_96_SG &&
										     TranslatePlateType((InfoPlate.SysavikPlateTypeEnum) plateType) ==
										     InfoPlate.enPlateLayout.Plate_ICB8_24_SG) ||
										    (layout ==
										     TranslatePlateType((InfoPlate.SysavikPlateTypeEnum) plateType)))
										{
											device.SetPlateType((uint) headstageID, (uint) plateType);
											PlateSupportInfo.PlateType = plateType;
										}
										else
										{
											// throw exception if the combination plate type and plate layout don't fit together.
											throw new ArgumentException("Invalid combination", "layout, plateType");
										}
									}
									else
									{
										// throw exception if plate type is out of allowed range.
										throw new ArgumentOutOfRangeException("plateType", plateType,
											"Invalid enum value");
									}
								}
								else if (PlateSupportInfo.Incub8Adapter ==
								         PlateSupportInfo.enIncub8Adapter.Incub8WithMultiwellAdapter)
								{
									// With the multiwell adapter the plate type is read as a
									// MultiwellPlateTypeEnum value and follows the same rule as
									// the MEA branch.
									if (Enum.IsDefined(typeof(InfoPlate.MultiwellPlateTypeEnum), (uint) plateType))
									{
										if (layout == TranslatePlateType((InfoPlate.MultiwellPlateTypeEnum) plateType))
										{
											device.SetPlateType((uint) headstageID, (uint) plateType);
											PlateSupportInfo.PlateType = plateType;
										}
										else
										{
											// throw exception if the combination plate type and plate layout don't fit together.
											throw new ArgumentException("Invalid combination", "layout, plateType");
										}
									}
									else
									{
										// throw exception if plate type is out of allowed range.
										throw new ArgumentOutOfRangeException("plateType", plateType,
											"Invalid enum value");
									}
								}

								break;

							default:
								// throw exception if the data source is out of allowed range.
								throw new ArgumentOutOfRangeException("SelectedDataSource",
									VelvaVia.DataSource.Settings.SelectedDataSource, "Invalid value");
						}
					}
					catch (Exception ex)
					{
						// Any validation or device error is only logged. In that case the override
						// set above is disarmed and PlateSupportInfo.PlateType keeps its earlier
						// value.
						overrideNextLayout = false;
						Console.WriteLine("plate: " + ex.Message);
					}

					// For Sysavik the insertion runs at once: it uses the override if it is still
					// armed, or after a failed validation reads the type from the device.
					if (mwDataSource.Settings.SelectedDataSource == DataSourceSettings.enDataSource.MultiwellSysavik)
					{
						OnPlateInserted();
					}
				}
			}
		}

		/// <summary>
		/// Any value other than the three mapped ones throws ArgumentOutOfRangeException instead of
		/// falling back to Unknown, unlike the int overload.
		/// </summary>
		private enClampState ToClampState(PlateClampEnumNet state)
		{
			switch (state)
			{
				case PlateClampEnumNet.CLOSED:
					return enClampState.Closed;

				case PlateClampEnumNet.OPEN:
					return enClampState.Open;

				case PlateClampEnumNet.UNKNOWN:
					return enClampState.Unknown;

				default:
					throw new ArgumentOutOfRangeException(nameof(state), state, null);
			}
		}

		/// <summary>
		/// Several types share a layout: both Plate_24W700_100PBB types give Plate_24W700_100PBB
		/// and both dummy types give Dummy, so the layout alone does not identify the type;
		/// PlateSupportInfo.PlateType keeps it.
		/// </summary>
		internal static InfoPlate.enPlateLayout TranslatePlateType(InfoPlate.MultiwellPlateTypeEnum plateType)
		{
			switch (plateType)
			{
				case InfoPlate.MultiwellPlateTypeEnum.Plate_24W700_100FMA:
					return InfoPlate.enPlateLayout.Plate_24W700_100FMA;
				case InfoPlate.MultiwellPlateTypeEnum.Plate_24W030MGA:
					return InfoPlate.enPlateLayout.Plate_24W030MGA;
				case InfoPlate.MultiwellPlateTypeEnum.Plate_72W500_100PMA:
					return InfoPlate.enPlateLayout.Plate_72W500_100PMA;
				case InfoPlate.MultiwellPlateTypeEnum.Plate_72W500_100FMA:
					return InfoPlate.enPlateLayout.Plate_72W500_100FMA;
				case InfoPlate.MultiwellPlateTypeEnum.Plate_24W700_100FMB:
					return InfoPlate.enPlateLayout.Plate_24W700_100FMB;
				case InfoPlate.MultiwellPlateTypeEnum.Plate_96W700_100FMA:
					return InfoPlate.enPlateLayout.Plate_96W700_100FMA;
				case InfoPlate.MultiwellPlateTypeEnum.Plate_96W300_80_1152FMA:
					return InfoPlate.enPlateLayout.Plate_96W300_80_1152FMA;
				case InfoPlate.MultiwellPlateTypeEnum.Plate_96W400_80_1152FMB:
					return InfoPlate.enPlateLayout.Plate_96W400_80_1152FMB;
				case InfoPlate.MultiwellPlateTypeEnum.Plate_24W300_30_1152GBA:
					return InfoPlate.enPlateLayout.Plate_24W300_30_1152GBA;
				case InfoPlate.MultiwellPlateTypeEnum.Plate_24W700_100FMC:
					return InfoPlate.enPlateLayout.Plate_24W700_100FMC;
				case InfoPlate.MultiwellPlateTypeEnum.Plate_96W700_100FMB:
					return InfoPlate.enPlateLayout.Plate_96W700_100FMB;
				case InfoPlate.MultiwellPlateTypeEnum.Plate_96W700_100GBC:
					return InfoPlate.enPlateLayout.Plate_96W700_100GBC;
				case InfoPlate.MultiwellPlateTypeEnum.Plate_96W700_100GBD:
					return InfoPlate.enPlateLayout.Plate_96W700_100GBD;
				case InfoPlate.MultiwellPlateTypeEnum.Plate_96W700_100PBB:
					return InfoPlate.enPlateLayout.Plate_96W700_100PBB;
				case InfoPlate.MultiwellPlateTypeEnum.Plate_24W300_30GMA:
					return InfoPlate.enPlateLayout.Plate_24W300_30GMA;
				case InfoPlate.MultiwellPlateTypeEnum.Plate_96W700_100GMA:
					return InfoPlate.enPlateLayout.Plate_96W700_100GMA;
				case InfoPlate.MultiwellPlateTypeEnum.Plate_24W300_30GBA:
					return InfoPlate.enPlateLayout.Plate_24W300_30GBA;
				case InfoPlate.MultiwellPlateTypeEnum.Plate_96W700_100GBA:
					return InfoPlate.enPlateLayout.Plate_96W700_100GBA;
				case InfoPlate.MultiwellPlateTypeEnum.Plate_24W300_30GBB:
					return InfoPlate.enPlateLayout.Plate_24W300_30GBB;
				case InfoPlate.MultiwellPlateTypeEnum.Plate_96W700_100GBB:
					return InfoPlate.enPlateLayout.Plate_96W700_100GBB;
				case InfoPlate.MultiwellPlateTypeEnum.Plate_24W300_30GBC:
					return InfoPlate.enPlateLayout.Plate_24W300_30GBC;
				case InfoPlate.MultiwellPlateTypeEnum.Plate_Linear:
					return InfoPlate.enPlateLayout.Plate_Linear;
				case InfoPlate.MultiwellPlateTypeEnum.Plate_24W700_100PBB_060:
					return InfoPlate.enPlateLayout.Plate_24W700_100PBB;
				case InfoPlate.MultiwellPlateTypeEnum.Plate_24W700_100PBB_062:
					return InfoPlate.enPlateLayout.Plate_24W700_100PBB;
				case InfoPlate.MultiwellPlateTypeEnum.Plate_Dummy_102:
					return InfoPlate.enPlateLayout.Dummy;
				case InfoPlate.MultiwellPlateTypeEnum.Plate_Dummy_126:
					return InfoPlate.enPlateLayout.Dummy;
				default:
					// No_Plate and unnamed values throw, which the callers in GetPlateLayout catch
					// and retry.
					throw new ArgumentOutOfRangeException(nameof(plateType), plateType, null);
			}
		}

		/// <summary>
		/// One-to-one mapping for Incub8 types; the 96-well Dummy and SG layouts that
		/// SetPlateLayout accepts have no type here and are never returned.
		/// </summary>
		internal static InfoPlate.enPlateLayout TranslatePlateType(InfoPlate.SysavikPlateTypeEnum plateType)
		{
			switch (plateType)
			{
				case InfoPlate.SysavikPlateTypeEnum.Plate_ICB8_24_Dummy:
					return InfoPlate.enPlateLayout.Plate_ICB8_24_Dummy;
				case InfoPlate.SysavikPlateTypeEnum.Plate_ICB8_24_SG:
					return InfoPlate.enPlateLayout.Plate_ICB8_24_SG;
				case InfoPlate.SysavikPlateTypeEnum.Plate_ICB8_24W700_100FRA:
					return InfoPlate.enPlateLayout.Plate_ICB8_24W700_100FRA;
				case InfoPlate.SysavikPlateTypeEnum.Plate_ICB8_96W700_100FRA:
					return InfoPlate.enPlateLayout.Plate_ICB8_96W700_100FRA;
				case InfoPlate.SysavikPlateTypeEnum.Plate_ICB8_24W700_50PE2A:
					return InfoPlate.enPlateLayout.Plate_ICB8_24W700_50PE2A;
				case InfoPlate.SysavikPlateTypeEnum.Plate_ICB8_96W700_50PE2A:
					return InfoPlate.enPlateLayout.Plate_ICB8_96W700_50PE2A;
				case InfoPlate.SysavikPlateTypeEnum.Plate_ICB8_Linear:
					return InfoPlate.enPlateLayout.Plate_ICB8_Linear;
				default:
					throw new ArgumentOutOfRangeException(nameof(plateType), plateType, null);
			}
		}

		/// <summary>
		/// Returns the first layout a device plate type translates to, or Undefined when not
		/// connected, without settings, after a throwing device call, or when nothing translates in
		/// time. On success PlateSupportInfo.PlateType holds the raw type, and each MEA or Sysavik
		/// read refreshes PlateSupportInfo.Incub8Adapter.
		/// </summary>
		private InfoPlate.enPlateLayout GetPlateLayout(bool withUnidentifiedPlateNotification, bool powerDown = false)
		{
			// -1 marks the plate type as unknown until a reading translates. It stays -1 on every
			// path that ends with Undefined.
			PlateSupportInfo.PlateType = -1;

			if (VelvaVia?.IsConnected == true)
			{
				var dataSourceSettings = VelvaVia.DataSource?.Settings;
				if (dataSourceSettings != null)
				{
					try
					{
						var wait = DateTime.Now;
						// Polls the plate type for up to one second, because the reading may not
						// be translatable right after the clamp closes. The loop returns on the
						// first value that translates to a layout. If none does within the time,
						// it falls through to the unidentified-plate event and the method returns
						// Undefined.
						while (DateTime.Now < wait.AddSeconds(1))
						{
							// The raw value is cast to whichever enum the data source and adapter
							// call for; a data source other than the two cases matches nothing, so
							// the loop keeps reading until time runs out.
							var plateType = device.GetPlateType((uint) headstageID);
							switch (dataSourceSettings.SelectedDataSource)
							{
								case DataSourceSettings.enDataSource.MultiwellMEA:

									// MEA-DACQ has no Incub8 Adapter Support
									PlateSupportInfo.Incub8Adapter = PlateSupportInfo.enIncub8Adapter.NoIncub8;

									var returnValueMwPlate = (InfoPlate.MultiwellPlateTypeEnum) plateType;
									Console.WriteLine("Plate Type: " + returnValueMwPlate);

									try
									{
										var retPlateLayout = TranslatePlateType(returnValueMwPlate);

										PlateSupportInfo.PlateType = ((int) plateType);
										return retPlateLayout;
									}
									catch (ArgumentOutOfRangeException)
									{
									}

									// This break leaves only the switch, so an untranslatable type
									// sends the loop round for another read.
									break;


								case DataSourceSettings.enDataSource.MultiwellSysavik:

									// The adapter kind is queried on every pass and decides which
									// enum the raw plate type is read as.
									PlateSupportInfo.Incub8Adapter =
										device.GetIncub8AdapterType((uint) headstageID) ==
										Incub8AdapterEnumNet.MULTIWELL_ADAPTER
											? PlateSupportInfo.enIncub8Adapter.Incub8WithMultiwellAdapter
											: PlateSupportInfo.enIncub8Adapter.Incub8Native;

									if (PlateSupportInfo.Incub8Adapter ==
									    PlateSupportInfo.enIncub8Adapter.Incub8WithMultiwellAdapter)
									{
										var returnValueMwPlateMea = (InfoPlate.MultiwellPlateTypeEnum) plateType;
										Console.WriteLine("Plate Type: " + returnValueMwPlateMea);

										try
										{
											var retPlateLayout = TranslatePlateType(returnValueMwPlateMea);

											PlateSupportInfo.PlateType = ((int) plateType);
											return retPlateLayout;
										}
										catch (ArgumentOutOfRangeException)
										{
										}
									}
									else
									{
										var returnValueSysavikPlate = (InfoPlate.SysavikPlateTypeEnum) plateType;
										Console.WriteLine("Plate Type: " + returnValueSysavikPlate);

										try
										{
											// Helper method to translate specific PlateLayout values to general PlateLayout values
											var retPlateLayout = TranslatePlateType(returnValueSysavikPlate);

											PlateSupportInfo.PlateType = ((int) plateType);
											return retPlateLayout;
										}
										catch (ArgumentOutOfRangeException)
										{
										}
									}

									break;
							}
						}

						// Reached only after the time limit with no translatable read; PlateType
						// stays -1.
						if (withUnidentifiedPlateNotification)
							EvtUnidentifiedPlate?.Invoke(this,
								new UnidentifiedPlateEventArgs(powerDown));
					}
					catch (Exception ex)
					{
						// A device exception ends polling at once and counts as unidentified, just
						// like a timeout.
						Console.WriteLine("plate: " + ex.Message);
						if (withUnidentifiedPlateNotification)
							EvtUnidentifiedPlate?.Invoke(this,
								new UnidentifiedPlateEventArgs(powerDown));
					}
				}
			}

			return InfoPlate.enPlateLayout.Undefined;
		}

		/// <summary>
		/// MEA asks the device for a raw code; Sysavik returns the Closed constant from
		/// GetPlateClampStateByHeadstage; without a device or with another source the state is
		/// inferred from whether Plate has a layout. Unlike SetClampState it neither updates
		/// lastClampState nor raises events.
		/// </summary>
		public enClampState GetClampState()
		{
			int clampState = -1;

			if ((VelvaVia.DataSource.Settings.SelectedDataSource == DataSourceSettings.enDataSource.MultiwellMEA) && (device != null))
			{
				try
				{

					// A failed read leaves -1, which maps to Unknown.
					clampState = (int) device.GetPlateClampState();
				}
				catch (Exception ex)
				{
					Console.WriteLine("clamp: " + ex.Message);
				}
			}
			else if ((VelvaVia.DataSource.Settings.SelectedDataSource == DataSourceSettings.enDataSource.MultiwellSysavik) && (device != null))
			{
				return GetPlateClampStateByHeadstage(); 
			}
			else
			{
				// no plate is inserted
				if (Plate.PlateLayout == InfoPlate.enPlateLayout.Undefined)
					return enClampState.Open;
				else
					return enClampState.Closed;
			}

			return ToClampState(clampState);
		}

		/// <summary>
		/// Raw codes are 0 Closed, 1 Open, 2 Moving, and any other value, including -1, becomes
		/// Unknown. Example: raw 1 gives Open, whose own enum value is 0.
		/// </summary>
		private enClampState ToClampState(int clampState)
		{
			var state = enClampState.Unknown;
			switch (clampState)
			{
				case 0:
					state = enClampState.Closed;
					break;
				case 1:
					state = enClampState.Open;
					break;
				case 2:
					state = enClampState.Moving;
					break;
			}

			return state;
		}

		/// <summary>
		/// Acts only when connected, with a device, and when the mapped state differs from
		/// lastClampState, so repeated reports of one state raise one event. lastClampState is
		/// updated before the handlers run. Unknown is recorded without an event, so Closed,
		/// Unknown, Closed raises Closed twice.
		/// </summary>
		internal void SetClampState(int state)
		{
			var newState = ToClampState(state);
			if ((VelvaVia.IsConnected) && (device != null) && (newState != lastClampState))
			{
				lastClampState = newState;

				switch (newState)
				{
					case enClampState.Unknown:
						break;

					case enClampState.Open:
						OnPlateEjected();
						break;

					case enClampState.Closed:
						OnPlateInserted();
						break;

					case enClampState.Moving:
						OnPlateMoving();
						break;

					default:
						throw new ArgumentOutOfRangeException();
				}
			}
		}

		/// <summary>
		/// Sysavik always reads Unlocked without touching the device. Otherwise no device, a
		/// non-multiwell source or a failing read leaves -1, giving Unknown, which EjectPlate and
		/// InsertPlate treat as not unlocked.
		/// </summary>
		public enLockState GetLockState()
		{
			int lockState = -1;

			if(VelvaVia.DataSource.Settings.SelectedDataSource == DataSourceSettings.enDataSource.MultiwellSysavik)
            {
				return enLockState.Unlocked;
			}

			if ((VelvaVia.DataSource is MultiwellDataSource) && (device != null))
			{
				try
				{
					lockState = (int) device.GetPlateClampLockState();
				}
				catch (Exception ex)
				{
					Console.WriteLine("lock: " + ex.Message);
				}
			}

			return ToLockState(lockState);
		}

		private enLockState ToLockState(int lockState)
		{
			var state = enLockState.Unknown;
			switch (lockState)
			{
				case 0:
					state = enLockState.Locked;
					break;
				case 1:
					state = enLockState.Unlocked;
					break;
			}

			return state;
		}

		/// <summary>
		/// No-op for Sysavik and when not connected to a multiwell source. The device call runs
		/// under deviceAccess, and an exception is only logged, so the caller cannot tell whether
		/// the lock changed.
		/// </summary>
		public void SetLockState(enLockState state)
		{
			if (VelvaVia.DataSource.Settings.SelectedDataSource == DataSourceSettings.enDataSource.MultiwellSysavik)
			{
				return;
			}

			if ((VelvaVia.IsConnected) && (VelvaVia.DataSource is MultiwellDataSource))
			{
				try
				{
					lock (deviceAccess)
					{
						if (state == enLockState.Locked)
						{
							device.LockPlateClamp();
						}
						else
						{
							device.UnlockPlateClamp();
						}
					}
				}
				catch (Exception ex)
				{
					Console.WriteLine("set lock: " + ex.Message);
				}
			}
		}

		/// <summary>
		/// Reads the switch at the fixed bus number and address. Any exception is logged and leaves
		/// -1, as does a non-multiwell source, and ToSwitchState turns that into Unknown. This read
		/// does not update lastSwitchState.
		/// </summary>
		public enTactileSwitchState GetTactileSwitchState()
		{
			int switchState = -1;

			if (VelvaVia.DataSource is MultiwellDataSource)
			{
				try
				{
					switchState = tactSwitch.TactSwitchGetState(tactSwitchBusNumber,
						tactSwitchBusAddress);
				}
				catch (Exception ex)
				{
					Console.WriteLine("switch: " + ex.Message);
				}
			}

			return ToSwitchState(switchState);
		}

		/// <summary>
		/// Example: raw 2 gives InsertPressed, whose enum value is 0; raw 0 gives NotPressed (2);
		/// values outside 0 to 2 give Unknown.
		/// </summary>
		private enTactileSwitchState ToSwitchState(int switchState)
		{
			enTactileSwitchState state;
			switch (switchState)
			{
				case 0:
					state = enTactileSwitchState.NotPressed;
					break;
				case 1:
					state = enTactileSwitchState.EjectPressed;
					break;
				case 2:
					state = enTactileSwitchState.InsertPressed;
					break;
				default:
					state = enTactileSwitchState.Unknown;
					break;
			}

			return state;
		}

		/// <summary>
		/// Raises EvtTactileSwitchState only when the mapped state differs from the last one, so
		/// repeated reports of one state raise one event. A press of either button while
		/// GetLockState reads Locked also sends ledPatternLocked to the switch display; otherwise
		/// nothing is sent.
		/// </summary>
		internal void SetTactileSwitchState(int switchState)
		{
			var state = ToSwitchState(switchState);
			if (state != lastSwitchState)
			{
				lastSwitchState = state;

				Console.WriteLine(state.ToString());

				string message;
				switch (state)
				{
					case enTactileSwitchState.NotPressed:
						message = "No button press";
						break;
					case enTactileSwitchState.InsertPressed:
						message = "Insert button pressed";
						if (GetLockState() == enLockState.Locked)
						{
							SetLEDPattern(ledPatternLocked);
						}

						break;
					case enTactileSwitchState.EjectPressed:
						message = "Eject button pressed";
						if (GetLockState() == enLockState.Locked)
						{
							SetLEDPattern(ledPatternLocked);
						}

						break;
					default:
						message = "Unknown button state";
						break;
				}

				EvtTactileSwitchState?.Invoke(this, new TactileSwitchStateEventArgs(DateTime.Now.Ticks, state,
					message));
			}
		}

		/// <summary>
		/// No-op without tactSwitch, which is null for sources other than MEA; the display write
		/// runs under deviceAccess.
		/// </summary>
		private void SetLEDPattern(int pattern)
		{
			if (tactSwitch != null)
			{
				lock (deviceAccess)
				{
					tactSwitch.TactSwitchSetDisplay(tactSwitchBusNumber, tactSwitchBusAddress, pattern);
				}
			}
		}

		/// <summary>
		/// Accepts selections 0 to 3 on multiplex plates only and returns silently otherwise. The
		/// offset is taken from the mux read back after the write, not from the argument, e.g. a
		/// read-back of 3 gives 864.
		/// </summary>
		public void SetPlateMux(int muxSelection)
		{
			if ((muxSelection < 0) || (muxSelection > 3) || !Plate.IsMultiplexPlate())
				return;

			var oldSelection = device.GetPlateMux((uint) headstageID);
			device.SetPlateMux((uint) headstageID, (uint) muxSelection);
			var checkMux = device.GetPlateMux((uint) headstageID);

			Console.WriteLine("muxer: old: " + oldSelection.ToString() + " new: " + checkMux.ToString());

			if (VelvaVia.DataSource is MultiwellDataSource mwDataSource)
				mwDataSource.SetChannelNumberOffset((int) checkMux * 288);
		}

		/// <summary>
		/// Returns 0 for non-multiplex plates or without a device, which
		/// OnPlateInsertedWithoutNotification turns into offset 0.
		/// </summary>
		public int GetPlateMux()
		{
			if (Plate.IsMultiplexPlate() && device != null)
				return (int) device.GetPlateMux((uint) headstageID);
			return 0;
		}

		/// <summary>
		/// One-shot flag set by SetPlateLayout and cleared by the next
		/// OnPlateInsertedWithoutNotification or by a failed validation.
		/// </summary>
		private bool overrideNextLayout;
		/// <summary>
		/// Layout used by the next insertion while overrideNextLayout is set.
		/// </summary>
		private InfoPlate.enPlateLayout overrideLayout;
		/// <summary>
		/// Records whether the current Plate layout came from the override rather than from a
		/// device read.
		/// </summary>
		private bool layoutFromOverride;

		/// <summary>
		/// No-op for Sysavik or without a device; otherwise forwards the flag for the stored
		/// headstage under deviceAccess.
		/// </summary>
		public void EnableTouchPad(bool enable)
		{
			if (VelvaVia.DataSource.Settings.SelectedDataSource == DataSourceSettings.enDataSource.MultiwellSysavik)
			{
				return;
			}

			if (device != null)
			{
				lock (deviceAccess)
				{
					device.SetTouchPadEnable((uint) headstageID, enable);
				}
			}
		}

		/// <summary>
		/// Same guards as EnableTouchPad; the value is passed unchanged to SetVolatileClampOffset.
		/// </summary>
		public void SetPlateMovementOffset(int distanceInMicroMeter)
		{
			if (VelvaVia.DataSource.Settings.SelectedDataSource == DataSourceSettings.enDataSource.MultiwellSysavik)
			{
				return;
			}

			if (device != null)
			{
				lock (deviceAccess)
				{
					device.SetVolatileClampOffset((uint)headstageID, distanceInMicroMeter);
				}
			}
		}

		/// <summary>
		/// Returns 0 for Sysavik or without a device, so a 0 result cannot be told apart from these
		/// cases.
		/// </summary>
		public int GetPlateMovementOffset()
		{
			int distanceInMicroMeter;
			if (VelvaVia.DataSource.Settings.SelectedDataSource == DataSourceSettings.enDataSource.MultiwellSysavik)
			{
				return 0;
			}

			if (device != null)
			{
				lock (deviceAccess)
				{
					distanceInMicroMeter = device.GetVolatileClampOffset((uint)headstageID);
				}
			}
			else
				return 0;

			return distanceInMicroMeter;
		}

		/// <summary>
		/// Only forgets the last clamp state; the device, callback subscription and tactSwitch
		/// stay. Afterwards the next Open, Closed or Moving code given to SetClampState raises its
		/// event even if it repeats the previous one.
		/// </summary>
		public void Disconnect()
		{
			lastClampState = enClampState.Unknown;
		}

		/// <summary>
		/// Switch bus handle, set in Initialize for MEA only and released in Dispose.
		/// </summary>
		private Branelor.Usb.CBranelorBus_SensorNet tactSwitch;
		/// <summary>
		/// Device handle from Initialize; several methods check it for null before use.
		/// </summary>
		private Branelor.Usb.CMultiwellDeviceNet device;

		/// <summary>
		/// Last reported states for change detection, written by the headstage callback,
		/// ReadPlateLayout and the setters; volatile so each read sees the latest write.
		/// </summary>
		private volatile enTactileSwitchState lastSwitchState;
		private volatile enClampState lastClampState;

		/// <summary>
		/// Fixed bus address and number of the tactile switch; ledPatternLocked is the display
		/// pattern sent on a press while locked.
		/// </summary>
		private const int tactSwitchBusAddress = 2;
		private const int tactSwitchBusNumber = 0;
		private const int ledPatternLocked = 0x0F0FF0F0;

		/// <summary>
		/// Headstage index from Initialize, cast to uint for device calls and matched against
		/// headstage numbers in callback pushes.
		/// </summary>
		private int headstageID;
		private CMultiwellCallbackFunctionNet multiwellCallbackFunctionNet;

		/// <summary>
		/// Carries the powerDown flag the insertion started with; it is false unless
		/// ReadPlateLayout ran without notification and with powerDown set.
		/// </summary>
		public class UnidentifiedPlateEventArgs : EventArgs
		{
			public UnidentifiedPlateEventArgs(bool powerDown)
			{
				PowerDown = powerDown;
			}

			public bool PowerDown { get; }
		}

		/// <summary>
		/// DateTimeTick is DateTime.Now.Ticks at the moment of raising, so local time in
		/// 100-nanosecond units.
		/// </summary>
		public class ClampStateEventArgs : EventArgs
		{
			public ClampStateEventArgs(long dateTimeTick, enClampState clampState, string message)
			{
				DateTimeTick = dateTimeTick;
				ClampState = clampState;
				Message = message;
			}

			public long DateTimeTick { get; }
			public enClampState ClampState { get; }
			public string Message { get; }
		}

		/// <summary>
		/// Same shape as ClampStateEventArgs, used for switch changes.
		/// </summary>
		public class TactileSwitchStateEventArgs : EventArgs
		{
			public TactileSwitchStateEventArgs(long dateTimeTick, enTactileSwitchState tactileSwitchState,
				string message)
			{
				DateTimeTick = dateTimeTick;
				TactileSwitchState = tactileSwitchState;
				Message = message;
			}

			public long DateTimeTick { get; }
			public enTactileSwitchState TactileSwitchState { get; }
			public string Message { get; }
		}


		#region IDisposable Support

		private bool disposed; // To detect redundant calls

		/// <summary>
		/// Releases only tactSwitch, and only when disposing is true; the device and the callback
		/// subscription are left alone, so Finish is still needed to unsubscribe. The disposed flag
		/// makes repeated calls do nothing.
		/// </summary>
		protected virtual void Dispose(bool disposing)
		{
			if (!disposed)
			{
				if (disposing)
				{
					tactSwitch?.Dispose();
				}

				disposed = true;
			}
		}

		public void Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
		}

		#endregion
	}
}
