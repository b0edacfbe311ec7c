/*
 * Base for pipette calibration commands. A subclass picks the endpoint and builds the body, and
 * PostAsync sends it through the communicator. The reply is reduced to a result tuple: a null
 * reply means failure, and any other reply means success.
 */
#region Using Directives

using Branelor.Multiwell.Remote;
using Branelor.Multiwell.Remote.Opentrons;
using Branelor.Multiwell.Settings.Pipetting;
using Branelor.Tools;
using Newtonsoft.Json.Linq;
using System.Threading.Tasks;

#endregion Using Directives

namespace Branelor.Multiwell.Pipet.Calibration.Pipette
{
	public abstract class PipetteCalibrationCommand : IBranelorCalibrationCommand
	{
		public enBranelorProtocolEndpoints Command { get; }
		public InfoPipette Pipette { get; }

		protected abstract JObject GetBody();

		/// <summary>
		/// The endpoint name is looked up from Command, so it changes only with the endpoint a
		/// subclass passes in.
		/// </summary>
		public string Name => BranelorProtocolEndpoints.GetEndpoint(this.Command);

		protected PipetteCalibrationCommand(enBranelorProtocolEndpoints command, InfoPipette pipette)
		{
			this.Command = command;
			this.Pipette = pipette;
		}

		public async Task<ResultTuple> PostAsync(IRestCommunicator communicator)
		{
			var result = await communicator.PostAsync(this.Command, GetBody());
			return ParseResult(result);
		}

		protected JObject GetPipetteBody()
		{
			// The mount enum name is lowercased, so Left is sent as "left".
			return new JObject
			{
				["mount"] = this.Pipette.Mount.ToString().ToLower(),
				["model"] = this.Pipette.GetOpentronsNameString(),
			};
		}

		private ResultTuple ParseResult(JObject result)
		{
			// Only a null reply counts as a failure; the reply's content is never inspected.
			if (result == null)
				return ResultTuple.CreateFailTuple("Action failed");
			return ResultTuple.CreateOkTuple();
		}

	}
}
