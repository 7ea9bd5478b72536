using System;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;
using Newtonsoft.Json;
using Torrovio.Interop;
using Torrovio.IPC.Services;
using Xunit;

namespace Torrovio.Tests
{
    public class InteropTests
    {
        [StructLayout(LayoutKind.Sequential)]
        public struct Pair { public int A; public int B; }

        public class Question { public string Text; }

        private static string NewEndpoint() => "Test_" + Guid.NewGuid().ToString("N");

        [Fact]
        public void JsonRpcClientGetsTheServersAnswer()
        {
            var name = NewEndpoint();
            using (var server = new RpcServer(name))
            {
                server.OnRpcMessage += (int methodId, byte[] request, out byte[] response) =>
                {
                    var question = JsonConvert.DeserializeObject<Question>(Encoding.UTF8.GetString(request));
                    response = Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(new Question { Text = methodId + ":" + question.Text }));
                    return 0;
                };
                Assert.True(server.Start());

                var answerLength = new JsonRpcClient(name).SendObject(7, new Question { Text = "where" }, out var answer, typeof(Question));

                Assert.Equal((uint)"{\"Text\":\"7:where\"}".Length, answerLength);
                Assert.Equal("7:where", ((Question)answer).Text);
            }
        }

        [Fact]
        public void FailuresComeBackAsStatusesAndTheServerGoesOn()
        {
            var name = NewEndpoint();
            Assert.Equal(RpcInterop.RPC_ENDPOINT_NOT_FOUND, RpcInterop.TorrovioRpcEzPostMessage(name, 1, null));
            var error = Assert.Throws<ApplicationException>(() => new RpcClient(name).SendObject(1, null, new byte[4]));
            Assert.Contains("does not exist", error.Message);

            using (var server = new RpcServer(name))
            {
                server.Start();
                Assert.Equal(RpcInterop.RPC_NOT_HANDLED, RpcInterop.TorrovioRpcEzCall(name, 1, null, new byte[4], out _, 2000));

                server.OnRpcMessage += (int methodId, byte[] request, out byte[] response) =>
                {
                    if (methodId == 1) throw new InvalidOperationException();
                    response = new byte[methodId];
                    return 0;
                };
                Assert.Equal(RpcInterop.RPC_HANDLER_FAILED, RpcInterop.TorrovioRpcEzCall(name, 1, null, new byte[4], out _, 2000));
                Assert.Equal(RpcInterop.RPC_ANSWER_TOO_LARGE, RpcInterop.TorrovioRpcEzCall(name, 8, null, new byte[4], out _, 2000));
                Assert.Equal(0u, RpcInterop.TorrovioRpcEzCall(name, 3, null, new byte[4], out var length, 2000));
                Assert.Equal(3u, length);
            }
        }

        [Fact]
        public void IpcQueueAnswersAMarshalledStructure()
        {
            var name = NewEndpoint();
            var posted = new ManualResetEventSlim();
            using (var server = new IpcServer(name, IpcTransport.Lpc, null, 1, 64))
            {
                server.DataReceived += (queue, message, messageLength, answer, answerLength) =>
                {
                    var pair = (Pair)IpcClient.CopyDataToObject(typeof(Pair), message);
                    if (pair.B == 0) { posted.Set(); return; }
                    IpcClient.GetBufferForObject(new Pair { A = pair.A + pair.B, B = queue.Length }, answer);
                };
                server.CreateQueue();

                var client = new IpcClient(name, IpcTransport.Lpc, 2000);
                var buffer = new byte[64];
                client.SendObject(new Pair { A = 2, B = 3 }, buffer);
                var result = (Pair)IpcClient.CopyDataToObject(typeof(Pair), buffer);
                Assert.Equal(5, result.A);
                Assert.Equal(name.Length, result.B);

                client.SendObject(new Pair { A = 1 }, null);
                Assert.True(posted.Wait(2000));
            }
        }
    }
}
