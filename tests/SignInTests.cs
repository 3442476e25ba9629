/*
 * Starts the API server on a free port in a background thread and waits until it accepts TCP
 * connections. It then stores the server's loopback address as the API server value and checks two
 * sign-in cases: a password returns a 32-character lowercase hex token, and an empty password
 * raises an ApiException with code 400 and a fixed message.
 */
using System;
using System.Net.Sockets;
using System.Threading;
using Newtonsoft.Json.Linq;
using torvolin.common.api;
using torvolin.common.toolkit;
using torvolin.stubs;
using Xunit;

namespace torvolin.Tests
{
    public class SignInTests
    {
        [Fact]
        public void SignInReturnsTheTokenAndAnEmptyPasswordFails()
        {
            var port = App.FreePort();
            new Thread(() => ApiServer.Main(new[] { port.ToString() })) { IsBackground = true }.Start();
            // Polls at most 100 times, 100 ms apart, so about ten seconds; the loop ends without
            // failing if the port never opens.
            for (var tries = 0; !Listening(port) && tries < 100; tries++)
            {
                Thread.Sleep(100);
            }
            LocalKV.Current.ApiServer.PostValue("http://127.0.0.1:" + port);

            var body = FunctionApi.PostUserSignIn(new FunctionApi.UserSignInRequest { Account = "ann", Password = "secret" });
            Assert.Matches("^[0-9a-f]{32}$", (string)JObject.Parse(body)["token"]);
            var error = Assert.Throws<BaseApi.ApiException>(() => FunctionApi.PostUserSignIn(new FunctionApi.UserSignInRequest { Account = "ann", Password = "" })).ErrorCode;
            Assert.Equal(400, error.Code);
            Assert.Equal("account and password are required", error.Desc);
        }

        static bool Listening(int port)
        {
            try
            {
                new TcpClient("127.0.0.1", port).Close();
                return true;
            }
            catch (SocketException)
            {
                return false;
            }
        }
    }
}
