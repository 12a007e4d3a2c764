using System.Runtime.InteropServices;
using TELSALIA.ICAP.Client.Impl;
namespace TELSALIA.ICAP.Client
{
    /// <summary>
    /// Factory Class as needed to create instance of all objects required to use ICAP communication to virus scanning server
    /// </summary>
    /// <remarks>
    /// Example to send file stream to ICAP server for Virus scanning
    /// <code>
    ///     IFactory factory = new Factory();
    ///     IICAPSettings settings = factory.CreateSettings();
    ///     settings.Server = "example.com";
    ///     settings.AuthenticationUsername = "/ldap=Administrator";
    ///     settings.Port = 1344;
    ///
    ///     IICAPClient client = factory.CreateClient();
    ///     IICAPResponse response;
    ///     response = client.CheckFile("~/eicar.com.txt", settings);
    /// </code>
    /// 
    /// Example to send file contents as byte[] for Virus scanning
    /// <code>
    ///     // NOTE -- From https://en.wikipedia.org/wiki/EICAR_test_file
    ///     byte[] teststring = System.Text.Encoding.ASCII.GetBytes("X5O!P%@AP[4\\PZX54(P^)7CC)7}$EICAR-STANDARD-ANTIVIRUS-TEST-FILE!$H+H*");
    /// 
    ///     IICAPSettings settings = factory.CreateSettings();
    ///     settings.Server = "Server-For-ICAP";
    ///     settings.AuthenticationUsername= "/ldap=Administrator"
    ///     settings.Port = 1344;
    /// 
    ///     IICAPResponse response;
    ///     IICAPClient b = factory.CreateClient();
    ///     
    ///     response = b.CheckFile(teststring, settings);
    /// </code>
    /// </remarks>
    [ComVisible(true)]
    [ClassInterface(ClassInterfaceType.None)]
    [ProgId("GSICAP.Factory")]
    [ComDefaultInterface(typeof(IFactory))]
    public class Factory: IFactory
    {
        /// <summary>
        /// Creates an instance of the ICAP Client which provides methods to send file to an ICAP server for Virus scanning
        /// </summary>
        /// <returns>Instance of ICAP Client which provides methods to send file to an ICAP server for Virus scanning</returns>
        public IICAPClient CreateClient()
        {
            // Each call returns a new client, and each client carries its own profile manager, so
            // profiles stored through one client are not visible to another.
            return new ICAPClient();
        }
        /// <summary>
        /// Creates an instance of the ICAP Settings which are required to communicate with an ICAP server for Virus scanning
        /// </summary>
        /// <returns>Instance of the ICAP Settings which are required to communicate with an ICAP server for Virus scanning</returns>
        public IICAPSettings CreateSettings()
        {
            // The new settings object starts from the defaults in ICAPSettings: REQMOD on port
            // 1344, client authentication on and Base64-encoded, no preview, no 204, no size
            // limit.
            return new ICAPSettings();
        }
    }
}
