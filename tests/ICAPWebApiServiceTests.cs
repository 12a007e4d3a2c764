/*
 * Each test gets a new instance of this class, so the ICAP service is started for that test when
 * the field is built and stopped in Dispose. Post writes a scratch file, sends its path with the
 * echo server's address as JSON, and returns the reply string, which the tests split on ';'.
 */
using System;
using System.IO;
using System.Net.Http;
using System.Threading.Tasks;
using ICAPWebApiService;
using Xunit;

namespace Tests
{
    /// <summary>
    /// The ICAP web service (006) as its service start joins it: OnStart hosts the controller on
    /// http://localhost:9000/, each test calls one route, OnStop ends it. Scans go to c-icap's echo.
    /// </summary>
    public class ICAPWebApiServiceTests : IClassFixture<CIcapServer>, IDisposable
    {
        private sealed class StartedService : ICAPService
        {
            /// <summary>
            /// OnStart runs inside the constructor, so by the time any test method runs, the
            /// service is already listening on the client's base address.
            /// </summary>
            public StartedService() { OnStart(new string[0]); }
            public void End() { OnStop(); }
        }

        private readonly CIcapServer _icap;
        private readonly StartedService _service = new StartedService();
        private readonly HttpClient _client = new HttpClient { BaseAddress = new Uri("http://localhost:9000/"), Timeout = TimeSpan.FromSeconds(30) };

        public ICAPWebApiServiceTests(CIcapServer pIcap)
        {
            _icap = pIcap;
        }

        public void Dispose()
        {
            _client.Dispose();
            _service.End();
        }

        private async Task<string> Post(string pRoute)
        {
            string path = Path.GetTempFileName();
            // The file holds 102400 zero bytes, big enough for the scan to carry a real body.
            File.WriteAllBytes(path, new byte[100 * 1024]);
            var request = new { FilePath = path, Server = "127.0.0.1", Port = _icap.Port, Path = "/echo" };
            HttpResponseMessage response = await _client.PostAsJsonAsync(pRoute, request);
            // The failure message includes the whole response, status and headers, so a failed
            // route shows why.
            Assert.True(response.IsSuccessStatusCode, response.ToString());
            return await response.Content.ReadAsAsync<string>();
        }

        [Fact]
        public async Task GetAll_ListsTheValues()
        {
            Assert.Equal("[\"value1\",\"value2\"]", await _client.GetStringAsync("icap/v1/getall"));
        }

        [Fact]
        public async Task Verify_ScansTheFile_AndAnswersClean_WithTheScansStatusAndHeaders()
        {
            string[] parts = (await Post("icap/v1/verify")).Split(';');
            // The first field is the verdict. The echo service flags nothing, so it reads False.
            Assert.Equal("False", parts[0]);
            Assert.Equal("ICAP/1.0 200 OK", parts[1]);
            // Headers in the third field are joined by '|', so the ISTag header is matched
            // together with its trailing separator.
            Assert.Contains("ISTag:\"CI0001-XXXXXXXXX\"|", parts[2]);
        }

        [Fact]
        public async Task Reqmod_AnswersVerdictStatusAndHeadersOfTheScan()
        {
            string[] parts = (await Post("icap/v1/reqmod")).Split(';');
            Assert.Equal("False", parts[0]);
            Assert.Equal("ICAP/1.0 200 OK", parts[1]);
            Assert.Contains("ISTag:\"CI0001-XXXXXXXXX\"|", parts[2]);
            // Reqmod answers with a fourth field, which stays empty for this scan.
            Assert.Equal("", parts[3]);
        }
    }
}
