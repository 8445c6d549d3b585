/*
 * Builds a service endpoint URL from four public fields, using http, port 8080 and the path
 * EGateway/EGateway.asmx when the protocol is empty, the port is zero or the path is empty.
 */
namespace EGatewayDB.Services
{
	public class ServiceDefinition
	{

		public string Protocol;
		public string HostName;
		public int    Port;
		public string URL;

		public string FormFullUrl()
		{
			string fullUrl = "";

			// Build Protocol part
			if( !string.IsNullOrEmpty( Protocol ) )
			{
				fullUrl += Protocol; // "http";
			}
			else
			{
				fullUrl += "http";
			}

			// Build Hostname Part
			fullUrl += "://";
			fullUrl += HostName;

			// Build Port Part
			fullUrl += ":";
			if( Port != 0 )
			{
				fullUrl += this.Port.ToString();
			}
			else
			{
				fullUrl += "8080";
			}

			// Build URL path
			fullUrl += "/";
			if( !string.IsNullOrEmpty( URL ) )
			{
				fullUrl += URL;
			}
			else
			{
				fullUrl += "EGateway/EGateway.asmx";
			}

			return fullUrl;
		}

	}
}
