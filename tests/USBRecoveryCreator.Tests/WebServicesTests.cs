/*
 * Runs WebServices against a SupportSite.Site on a loopback port, which SupportSiteFixture starts
 * once for the test class and stops after its last test. The fixture writes a data file with one
 * user and two orders, one active and one expired, together with two recovery files. It then
 * points the static Constants service URLs and the roaming folder at the site and its temp folder,
 * and Dispose restores them. Each test signs in through PostEntitlement. The download tests then
 * post a request that carries the returned EntitlementResponse.
 */
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using USBRecoveryCreator.Common;
using USBRecoveryCreator.Model;
using USBRecoveryCreator.Utilities;
using Xunit;

namespace USBRecoveryCreator.Tests
{
    /// <summary>
    /// The support-site stand-in, started on a free loopback port with a data file of its own,
    /// and Constants pointed at it.
    /// </summary>
    public sealed class SupportSiteFixture : IDisposable
    {
        /// <summary>
        /// Field initializers run before the constructor body rewrites these statics, so the
        /// original values are captured here. Dispose restores them by index, so this order must
        /// match the order it uses.
        /// </summary>
        private readonly string[] originalValues =
        {
            Constants.LocalServiceEntitlement, Constants.LocalServiceDownload, Constants.LocalServiceDownloadProgress,
            Constants.LocalServiceRegenrate, Constants.LocalServiceUsbProgress, Constants.userRomingFolderRootPath
        };

        private readonly SupportSite.Site site;

        public SupportSiteFixture()
        {
            Folder = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
            // Both orders name the folder "Recovery". The contents written here, one byte and 2048
            // zero bytes, fix the sizes and MD5s that the download test expects.
            Directory.CreateDirectory(Path.Combine(Folder, "Recovery"));
            System.IO.File.WriteAllText(Path.Combine(Folder, "Recovery", "recovery.7z"), "a");
            System.IO.File.WriteAllBytes(Path.Combine(Folder, "Recovery", "drivers.iso"), new byte[2048]);
            System.IO.File.WriteAllText(Path.Combine(Folder, "site.xml"),
                "<SupportSite><User id='ann@example.com' password='right-password' />" +
                "<Order id='1001' os='Windows 11 Pro' serialNumber='SN1001' machineType='21AH' owner='ann@example.com' state='active' folder='Recovery' />" +
                "<Order id='1002' os='Windows 10 Pro' serialNumber='SN1002' machineType='20XW' owner='ann@example.com' state='expired' folder='Recovery' />" +
                "</SupportSite>");

            // Binding port 0 lets the OS pick a free port. The probe is stopped right away so the
            // site can bind that port.
            TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            // The trailing slash matters, because service paths and the files/ path are appended
            // straight onto Prefix.
            Prefix = "http://127.0.0.1:" + port + "/";
            site = new SupportSite.Site(Prefix, Path.Combine(Folder, "site.xml"));
            site.Start();

            Constants.LocalServiceEntitlement = Prefix + "dds/services/entitlement";
            Constants.LocalServiceDownload = Prefix + "dds/services/download";
            Constants.LocalServiceDownloadProgress = Prefix + "dds/services/downloadProgress";
            Constants.LocalServiceRegenrate = Prefix + "dds/services/regenerateUrl";
            Constants.LocalServiceUsbProgress = Prefix + "dds/services/usbProgress";
            // The sign-in answer is saved under this folder, and
            // SavedSignInAnswerGivesTheActiveOrderList reads it back from there.
            Constants.userRomingFolderRootPath = Path.Combine(Folder, "Roaming");
        }

        /// <summary>Temp folder of the data file, the recovery files and the roaming folder.</summary>
        public string Folder { get; }

        /// <summary>Address of the stand-in.</summary>
        public string Prefix { get; }

        public void Dispose()
        {
            // The site is stopped before the folder is deleted, since it reads its data file and
            // serves its files from there.
            site.Stop();
            Constants.LocalServiceEntitlement = originalValues[0];
            Constants.LocalServiceDownload = originalValues[1];
            Constants.LocalServiceDownloadProgress = originalValues[2];
            Constants.LocalServiceRegenrate = originalValues[3];
            Constants.LocalServiceUsbProgress = originalValues[4];
            Constants.userRomingFolderRootPath = originalValues[5];
            Directory.Delete(Folder, true);
        }
    }

    /// <summary>
    /// Sign-in, the saved order list and download requests against the support-site stand-in.
    /// </summary>
    public class WebServicesTests : IClassFixture<SupportSiteFixture>
    {
        private readonly SupportSiteFixture fixture;

        public WebServicesTests(SupportSiteFixture fixture)
        {
            this.fixture = fixture;
        }

        /// <summary>
        /// Builds a sign-in request with the given password, posts it and deserializes the reply.
        /// Every call is a fresh sign-in, so no session carries over between tests.
        /// </summary>
        private static DDM SignIn(string password)
        {
            DDM request = new DDM
            {
                Entitlement = new Entitlement { evritraID = "ann@example.com", password = password },
                Metrics = new Metrics { brand = "brand", machineType = "Laptop" }
            };
            return Serializer.Deserialize<DDM>(WebServices.PostEntitlement(request));
        }

        /// <summary>
        /// Signs in first so that the download request carries a current EntitlementResponse.
        /// </summary>
        private static DDM RequestDownload(string orderId)
        {
            DDM request = new DDM
            {
                EntitlementResponse = SignIn("right-password").EntitlementResponse,
                downloadRequest = new DownloadRequst { ID = orderId, Force = 0 }
            };
            return Serializer.Deserialize<DDM>(WebServices.PostDownloadRequest(request));
        }

        [Fact]
        public void RightPasswordSignsInWithTheActiveOrders()
        {
            EntitlementResponse response = SignIn("right-password").EntitlementResponse;

            Assert.Equal(0, response.code);
            Assert.False(string.IsNullOrEmpty(response.sessionId));
            // Order 1002 is expired, so only 1001 is listed.
            ActiveOrders order = Assert.Single(response.ActiveOrders);
            Assert.Equal(new[] { "1001", "Windows 11 Pro", "SN1001", "21AH" }, new[] { order.id, order.os, order.serialNumber, order.machineType });
        }

        [Fact]
        public void WrongPasswordAnswers201()
        {
            EntitlementResponse response = SignIn("wrong-password").EntitlementResponse;

            Assert.Equal(201, response.code);
            // A failed sign-in still gives a non-null empty order list.
            Assert.Empty(response.ActiveOrders);
        }

        [Fact]
        public void SavedSignInAnswerGivesTheActiveOrderList()
        {
            // The reply is ignored. The call only serves to save the sign-in answer that
            // GetActiveOrderList parses.
            SignIn("right-password");

            var orders = WebServices.GetActiveOrderList(Path.Combine(Constants.userRomingFolderRootPath, Constants.EntitlementResponse));

            Assert.Equal(new[] { "1001" }, orders.Select(x => x.id));
        }

        [Fact]
        public void GoodOrderListsItsFilesWithSizesAndMD5s()
        {
            DownloadResponse response = RequestDownload("1001").DownloadResponse;

            Assert.Equal(0, response.Code);
            Assert.Equal(new[] { "drivers.iso", "recovery.7z" }, response.Recovery.FileList.Select(x => x.Name));
            // Size is in kilobytes. drivers.iso has 2048 bytes, so 2048 / 1024 = 2.0, and
            // recovery.7z holds one character, so its size is 1 / 1024.
            Assert.Equal(new[] { 2.0, 1 / 1024.0 }, response.Recovery.FileList.Select(x => x.Size));
            Assert.Equal(new[] { "c99a74c555371a433d121f551d6c6398", "0cc175b9c0f1b6a831c399e269772661" },
                         response.Recovery.FileList.Select(x => x.ISOLevelMD5));
            // Each Source is files/<order id>/<name> on the site, followed by a query string that
            // is not checked.
            Assert.All(response.Recovery.FileList, x => Assert.StartsWith(fixture.Prefix + "files/1001/" + x.Name + "?", x.Source));
        }

        [Fact]
        public void ExpiredOrderAnswers301()
        {
            DownloadResponse response = RequestDownload("1002").DownloadResponse;

            Assert.Equal(301, response.Code);
            // An expired order gets code 301 and no Recovery block at all.
            Assert.Null(response.Recovery);
        }
    }
}
