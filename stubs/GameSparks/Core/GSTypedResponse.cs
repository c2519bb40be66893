// Stand-in for the GameSparks SDK (GameSparks.Core.GSTypedResponse): an answer or message from the server, read through GSData; not GameSparks' code.
namespace GameSparks.Core {
	public class GSTypedResponse {
		protected GSTypedResponse(GSData data) {
			BaseData = data;
		}

		public GSData BaseData { get; }

		public GSData Errors => BaseData.GetGSData("error");

		public bool HasErrors => Errors != null;

		public GSData ScriptData => BaseData.GetGSData("scriptData");

		public string JSONString => BaseData.JSON;
	}
}
