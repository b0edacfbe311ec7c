/*
 * Splits a plate into recording regions and tracks which region the plate handler's mux currently
 * selects. On a multiplex plate there are four regions keyed by mux, and each region ID runs
 * opposite to its mux. Any other plate gets one "Full Plate" region. The region table is rebuilt
 * when the handler is constructed and whenever the plate raises EvtReset. SwitchRegion sets the
 * mux and arms the inherited wait, which EvaluateSwitchProgress then anchors on the next packet
 * and reports until it ends.
 */
using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Linq;
using Branelor.Multiwell.Utilities;
using VelvaVia;
using GalmeNex;

namespace Branelor.Multiwell.ScreenControls
{
    public class PlateRegionHandler : FilterWaitHandler
    {
        #region Constant Data Members

        /// <summary>
        /// the default number of regions on a multiplexable plate.
        /// </summary>
        public const int RegionsOnMultiplexPlate = 4;

        #endregion

        #region Data Members

        /// <summary>
        /// Gives access to the plate and to the mux through GetPlateMux and SetPlateMux.
        /// </summary>
        private readonly IPlateHandler plateHandler;

        #endregion

        #region Properties

        public PlateRegion CurrentPlateRegion { get; set; }

        /// <summary>
        /// Keyed by mux, not by region ID: keys 0 to 3 on a multiplex plate, only key 0 otherwise,
        /// and empty while the layout is undefined.
        /// </summary>
        public Dictionary<int, PlateRegion> PlateRegions { get; }

        #endregion

        #region Constructor

        public PlateRegionHandler(IPlateHandler plateHandler,
            decimal highPassCutoff)
            : base(highPassCutoff)
        {
            this.plateHandler = plateHandler;
            // Because of this subscription, every plate reset rebuilds the dictionary and the
            // current region.
            plateHandler.Plate.EvtReset += OnPlateReset;
            this.PlateRegions = new Dictionary<int, PlateRegion>();
            this.CurrentPlateRegion = new PlateRegion();
            this.InitializePlateRegions();
        }

        #endregion

        #region Methods
        /// <summary>
        /// called when the plate is reset.
        /// updates the internal region dictionary accordingly.
        /// </summary>
        private void OnPlateReset(object sender, EventArgs args)
        {
            this.InitializePlateRegions();
        }
        private void InitializePlateRegions()
        {
            this.PlateRegions.Clear();
            // With an undefined layout the dictionary stays empty, and CurrentPlateRegion keeps
            // its previous value.
            if (this.plateHandler.Plate.PlateLayout == InfoPlate.enPlateLayout.Undefined)
            {
                return;
            }

            if (this.plateHandler.Plate.IsMultiplexPlate())
            {
                for (var i = 0; i < RegionsOnMultiplexPlate; i++)
                {
                    this.PlateRegions.Add(i, MakeMultiplexRegion(this.plateHandler.Plate, i));
                }

                var currentMux = this.plateHandler.GetPlateMux();
                // The current region follows the mux already set on the plate handler; a mux
                // outside 0 to 3 makes this lookup throw KeyNotFoundException.
                this.CurrentPlateRegion = this.PlateRegions[currentMux];
            }
            else
            {
                var plateRegion = MakeRegionRegularPlate(this.plateHandler.Plate);

                this.PlateRegions.Add(0, plateRegion);
                this.CurrentPlateRegion = plateRegion;
            }
        }
        public static PlateRegion MakeRegionRegularPlate(InfoPlate plate)
        {
            // The channel lookup below indexes this copy by well ID, so it relies on each key
            // being equal to its well's ID.
            var wells = plate.Wells.ToDictionary(x => x.Key, x => x.Value);

            var plateRegion = new PlateRegion {ID = 0, InternalPlateMux = 0, Label = "Full Plate"};
            plateRegion.Wells = wells.Values.Select(x => x.ID).OrderBy(x => x).ToList();
            plateRegion.Channels = plateRegion.Wells.SelectMany(x => wells[x].RecordingElectrodes).Select(x =>
                x.ChannelID).OrderBy(x => x).ToList();

            plateRegion.ChannelOffset = 0;
            return plateRegion;
        }
        public static PlateRegion MakeMultiplexRegion(InfoPlate plate, int mux)
        {
            var plateRegion = new PlateRegion();
            plateRegion.InternalPlateMux = mux;
            // Mux 0 becomes region 3 and mux 3 becomes region 0.
            plateRegion.ID = RegionsOnMultiplexPlate - 1 - mux;
            plateRegion.Label = "Plate Region " + plateRegion.ID;
            plateRegion.Wells = new List<int>();
            // Example: mux 2 gives an offset of 576.
            plateRegion.ChannelOffset = plateRegion.InternalPlateMux * 288;

            // Wells keep the order that GetWellsInPlateRegion returns; only Channels are sorted.
            plateRegion.Wells = plate.GetWellsInPlateRegion(plateRegion.ID).Select(x => x.ID).ToList();
            plateRegion.Channels = plateRegion.Wells.SelectMany(x => plate.Wells[x].RecordingElectrodes).Select(x =>
                x.ChannelID).OrderBy(x => x).ToList();

            return plateRegion;
        }
        /// <summary>
        /// Result of one EvaluateSwitchProgress call, with a percentage from 0 to 100.
        /// </summary>
        public class RegionSwitchProgress
        {
            public enSwitchProgress SwitchProgress { get; set; }

            public int SwitchPercentage { get; set; }

            public bool FirstPacketInSwitch { get; set; }
        }

        /// <summary>
        /// evaluate state of switch progress
        /// </summary>
        public RegionSwitchProgress EvaluateSwitchProgress(long currentPacketTo)
        {
            var result = new RegionSwitchProgress();

            // Non-multiplex plates, and multiplex plates with no switch pending, report Finished
            // with 0 percent.
            if (this.filterWaitInProgress && this.plateHandler.Plate.IsMultiplexPlate())
            {
                if (this.waitStarted)
                {
                    // The first packet after a switch anchors the wait, so the wait counts from
                    // packet time and not from the moment SwitchRegion ran.
                    this.startFilterWaitTimestamp = currentPacketTo;
                    this.endFilterWaitTimestamp = this.startFilterWaitTimestamp + this.GetWaitTime();
                    this.waitStarted = false;
                    result.FirstPacketInSwitch = true;
                }

                if (currentPacketTo < this.endFilterWaitTimestamp)
                {
                    result.SwitchProgress = enSwitchProgress.Ongoing;
                    // Example: wait time 3000 and first packet 1000 give a wait from 1000 to 4000;
                    // a packet at 2500 gives 1500 * 100 / 3000 = 50.
                    result.SwitchPercentage = (int)
                        ((currentPacketTo - this.startFilterWaitTimestamp) * 100L /
                         (this.endFilterWaitTimestamp - this.startFilterWaitTimestamp));
                }
                else
                {
                    // JustFinished is reported once, because clearing the flag makes every later
                    // call report Finished.
                    result.SwitchProgress = enSwitchProgress.JustFinished;
                    result.SwitchPercentage = 100;
                    this.CurrentPlateRegion.Visited = true;
                    this.filterWaitInProgress = false;
                }
            }
            else
            {
                result.SwitchProgress = enSwitchProgress.Finished;
                result.SwitchPercentage = 0;
            }

            return result;
        }
        /// <summary>
        /// advances to the next region
        /// </summary>
        public void SwitchRegion()
        {
            //prevent switch on a non-multiplex plate including the switch "full plate".
            //otherwise nothing would protect recording on the full plate from hw switches
            if (!this.plateHandler.Plate.IsMultiplexPlate())
            {
                return;
            }

            this.filterWaitInProgress = true;
            this.waitStarted = true;

            // Stepping the mux down wraps 0 around to 3; since ID = 3 - mux, this walks region IDs
            // 0, 1, 2, 3 and then back to 0.
            var nextMux = this.plateHandler.GetPlateMux() - 1;
            if (nextMux < 0)
            {
                nextMux = RegionsOnMultiplexPlate - 1;
            }

            this.SwitchToRegionInternal(nextMux);
        }

        private void SwitchToRegionInternal(int nextMux)
        {
            Console.WriteLine("switch to next mux: " + nextMux);
            // The mux is written before CurrentPlateRegion is updated, and nextMux must already be
            // a key in PlateRegions.
            this.plateHandler.SetPlateMux(nextMux);
            this.CurrentPlateRegion = this.PlateRegions[nextMux];
        }

        public void SwitchRegion(int regionID)
        {
            //prevent switch on a non-multiplex plate including the switch "full plate".
            //otherwise nothing would protect recording on the full plate from hw switches
            if (!this.plateHandler.Plate.IsMultiplexPlate())
            {
                return;
            }

            this.waitStarted = true;
            this.filterWaitInProgress = true;

            //get mux for given regionID
            var nextMux = this.PlateRegions.First(x => x.Value.ID == regionID).Key;

            this.SwitchToRegionInternal(nextMux);
        }

        #endregion

        #region Enums
        /// <summary>
        /// Ongoing while waiting, JustFinished on the packet that ends the wait, and Finished
        /// otherwise.
        /// </summary>
        public enum enSwitchProgress
        {
            Ongoing,
            JustFinished,
            Finished
        }
        #endregion
    }
}
