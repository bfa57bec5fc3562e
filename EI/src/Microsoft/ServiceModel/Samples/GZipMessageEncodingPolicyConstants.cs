/*
 * Name, namespace and prefix constants identifying the GZip message encoding policy assertion.
 */
namespace Microsoft.ServiceModel.Samples
{
	internal static class GZipMessageEncodingPolicyConstants
	{
		public const string GZipEncodingName = "GZipEncoding";
		public const string GZipEncodingNamespace = "http://schemas.microsoft.com/ws/06/2004/mspolicy/netgzip1";
		public const string GZipEncodingPrefix = "gzip";
	}
}
