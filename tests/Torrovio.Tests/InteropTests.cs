using System;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;
using Newtonsoft.Json;
using Torrovio.Interop;
using Torrovio.IPC.Services;
using Torrovio.Ipc;
using Torrovio.Memory;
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
        public void AnAnswerEndingInAPartOfAnElementGivesOnlyTheWholeElements()
        {
            Assert.Equal(new[] { 1 }, (int[])RpcClient.CopyDataToArray(typeof(int), new byte[] { 1, 0, 0, 0, 2, 0 }));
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

        private class DoublingServer : Torrovio.Ipc.RemotingServer
        {
            public DoublingServer(string queue) : base(queue, new IntPtr(1)) { }

            protected override bool HandleMessage(int messageId, ulong messageData, ref ulong functionResult, bool isSynchronous)
            {
                if (messageId == 2) throw new InvalidOperationException("cannot double " + messageData);
                functionResult = messageData * 2;
                return messageId == 1;
            }
        }

        private class Client : RemotingClient
        {
            public Client(string queue) : base(queue, new IntPtr(1)) { }
            public ulong Call(int messageId, ulong data) => CallMethod(messageId, data);
        }

        [Fact]
        public void RemotingCallReturnsTheResultOrRaisesTheServersException()
        {
            SharedMemory.Initialize(null);
            var queue = NewEndpoint();
            var server = new DoublingServer(queue);
            server.Start();
            var client = new Client(queue);

            Assert.Equal(42ul, client.Call(1, 21));
            var unknown = Assert.ThrowsAny<Exception>(() => client.Call(3, 1));
            Assert.Contains("did not know how to process message ID 0x3", unknown.Message);
            var failed = Assert.ThrowsAny<Exception>(() => client.Call(2, 5));
            Assert.Contains("cannot double 5", failed.Message);
        }

        [Fact]
        public void ScoutTracesOnlyTheSourcesInItsMask()
        {
            var output = new System.IO.StringWriter();
            var listener = new System.Diagnostics.TextWriterTraceListener(output);
            System.Diagnostics.Trace.Listeners.Add(listener);
            try
            {
                ScoutInterop.Initialize(System.IO.Path.GetTempPath());
                ScoutInterop.trcSourceMask = TraceSource.Robot | TraceSource.IPC;
                ScoutInterop.Trace(TraceSource.Web, TraceLevel.Error, "dropped");
                ScoutInterop.Trace(TraceSource.Robot, (TraceLevel)15, "kept {0}", 1);
                ScoutInterop.Trace(TraceSource.Robot, TraceLevel.None, "no level");
                ScoutInterop.TraceException(TraceSource.IPC, new InvalidOperationException("outer", new TimeoutException("inner")));
                listener.Flush();
            }
            finally
            {
                System.Diagnostics.Trace.Listeners.Remove(listener);
                ScoutInterop.trcSourceMask = TraceSource.All;
            }

            var text = output.ToString();
            Assert.DoesNotContain("dropped", text);
            Assert.DoesNotContain("no level", text);
            Assert.Contains("[Warning] [Robot]", text);
            Assert.Contains("kept 1", text);
            Assert.Contains("1) System.InvalidOperationException: outer", text);
            Assert.Contains("2) System.TimeoutException: inner", text);
        }

        [Fact]
        public void ScoutReadsTheBitnessFromThePeHeader()
        {
            // mscorlib is a PE32 image; a file with no PE header is refused
            Assert.False(ScoutInterop.Is64BitModule(typeof(object).Assembly.Location));
            var notAnImage = System.IO.Path.GetTempFileName();
            try
            {
                System.IO.File.WriteAllText(notAnImage, "MZ but nothing more");
                Assert.Throws<BadImageFormatException>(() => ScoutInterop.Is64BitModule(notAnImage));
                Assert.Null(ScoutInterop.AnalyzeDllExports(notAnImage));
            }
            finally
            {
                System.IO.File.Delete(notAnImage);
            }
        }

        [Fact]
        public void UtilitiesLibraryIsLookedForInTheSearchPath()
        {
            var folder = System.IO.Path.Combine(System.IO.Path.GetTempPath(), Guid.NewGuid().ToString("N"));
            System.IO.Directory.CreateDirectory(folder);
            try
            {
                System.IO.File.WriteAllText(System.IO.Path.Combine(folder, IntPtr.Size == 8
                    ? UtilitiesInterop.UTILITIES_MODULE_NAME64 : UtilitiesInterop.UTILITIES_MODULE_NAME32), "not a library");
                var ex = Record.Exception(() => UtilitiesInterop.Initialize("missing;" + folder));
                Assert.False(ex is System.IO.FileNotFoundException, ex?.Message);
            }
            finally
            {
                System.IO.Directory.Delete(folder, true);
            }
        }
    }
}
