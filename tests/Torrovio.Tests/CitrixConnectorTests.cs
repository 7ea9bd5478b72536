using System;
using System.Threading;
using System.Threading.Tasks;
using Moq;
using RaltaRix.ApplicationFramework.AssistedSignOn;
using RaltaRix.Connectors.Citrix;
using RaltaRix.Connectors.Citrix.ICAClient;
using RaltaRix.Connectors.Citrix.Threading;
using Torrovio.Citrix.RemoteServices;
using Torrovio.Citrix.Services;
using Torrovio.RaltaRix.Citrix;
using Torrovio.Shared.Remoting.Common;
using Torrovio.Shared.Remoting.Server;
using Xunit;

namespace Torrovio.Tests
{
    public class CitrixConnectorTests
    {
        // A context's dialog dismissals are kept as a serialized list and read back from that string.
        [Fact]
        public void DismissalList_ReadsBackWhatItSerialized()
        {
            var list = new DismissalSpecificationList();
            list.Add(new DismissalSpecification { TitleText = "Security Warning", IgnoreCase = true, Keys = "{ENTER}" });
            list.Add(new DismissalSpecification { TitleText = "Session*", TitleMatchStyle = TextMatchStyle.Wildcard, Keys = "%Y" });

            var read = new DismissalSpecificationList(list.Serialize());

            Assert.Equal(2, read.Count);
            Assert.Equal("Security Warning", read[0].TitleText);
            Assert.True(read[0].IgnoreCase);
            Assert.Equal(TextMatchStyle.Wildcard, read[1].TitleMatchStyle);
            Assert.Equal("%Y", read[1].Keys);
        }

        // Connection types other than the two StoreFront ones make no ICA file and leave the reason empty.
        [Fact]
        public void CreateIcaFile_OtherConnectionType_FailsWithoutReason()
        {
            var data = new CitrixContextData { Name = "ctx", CitrixConnectionType = CitrixConnectionType.MetaFrame };
            var icaFile = new CitrixIcaFile(data, null);

            Assert.False(icaFile.CreateIcaFile("/app:Notepad"));
            Assert.Equal(string.Empty, icaFile.FailReason);
        }

        // A receive without a time limit waits for the next item, also when earlier sends left the queue's event set.
        [Fact]
        public void ThreadQueue_ReceiveWithoutTimeLimit_WaitsForTheNextItem()
        {
            var queue = new ThreadQueue("Messages", 5);
            queue.Send("first");
            queue.Send("second");
            Assert.Equal("first", queue.Receive(Timeout.Infinite));
            Assert.Equal("second", queue.Receive(Timeout.Infinite));

            var sender = new Thread(() => { Thread.Sleep(200); queue.Send("third"); });
            sender.Start();
            Assert.Equal("third", queue.Receive(Timeout.Infinite));
            sender.Join();
        }

        // A receive waiting on an empty named queue lets a send through to it.
        [Fact]
        public void QueueManager_ReceiveOnAnEmptyQueue_LetsASendThrough()
        {
            const string name = "QueueManagerTests.Messages";
            QueueManager.CreateQueue(name, 5, new BaseThread(name));

            Task<object> receive = Task.Run(() => QueueManager.Receive(name));
            Thread.Sleep(200);
            Task send = Task.Run(() => QueueManager.Send(name, "item"));

            Assert.True(send.Wait(5000));
            Assert.True(receive.Wait(5000));
            Assert.Equal("item", receive.Result);
            QueueManager.CloseQueue(name);
        }

        // Claiming every unit without a time limit waits until the other holder has given them all back.
        [Fact]
        public void Semaphore_AcquireAllWithoutTimeLimit_WaitsForEveryUnit()
        {
            var semaphore = new global::RaltaRix.Connectors.Citrix.Threading.Semaphore(2);
            semaphore.Acquire();
            semaphore.Acquire();
            var holder = new Thread(() => { Thread.Sleep(100); semaphore.Release(); Thread.Sleep(200); semaphore.Release(); });
            holder.Start();

            Assert.True(semaphore.AcquireAll());
            Assert.Equal(0, semaphore.Count);
            holder.Join();
        }

        // A context with no stored Citrix credentials asks for them: what the user enters and confirms is kept; only a
        // cancelled dialog drops the temporary entry and fails.
        [Fact]
        public void CheckCitrixCredentials_NoneStored_ConfirmedKeeps_CancelledFails()
        {
            var data = new CitrixContextData { Name = "ctx", CitrixConnectionType = CitrixConnectionType.StoreFront };
            var confirmed = new Mock<IAssistedSignOnService>();
            bool cancelled = false;
            confirmed.Setup(a => a.ShowCredentialDialog("ctx", It.IsAny<string>(), out cancelled));
            new CitrixCredentialManager(confirmed.Object).CheckCitrixCredentials("ctx", data);
            confirmed.Verify(a => a.RemoveApplication(It.IsAny<string>()), Times.Never());

            var dismissed = new Mock<IAssistedSignOnService>();
            cancelled = true;
            dismissed.Setup(a => a.ShowCredentialDialog("ctx", It.IsAny<string>(), out cancelled));
            Assert.Throws<ApplicationException>(() => new CitrixCredentialManager(dismissed.Object).CheckCitrixCredentials("ctx", data));
            dismissed.Verify(a => a.RemoveApplication("ctx"));
        }

        // A file the remote project does not have stays missing when asked again: a failed lookup is not cached as found.
        [Fact]
        public void RemoteProjectContent_MissingFile_IsMissingAgain()
        {
            var proxy = new Mock<IProxyObject>();
            proxy.Setup(p => p.InvokeMethod("TryGetContent", It.IsAny<object[]>())).Returns(false);
            var creator = Mock.Of<IRemoteServiceCreator>(c => c.CreateRemoteServiceProxy(It.IsAny<Type>()) == proxy.Object);
            var content = new RemoteProjectContentService(creator);

            Assert.False(content.TryGetContent("notes.txt", out string first));
            Assert.False(content.TryGetContent("notes.txt", out string second));
        }

        // A run's Citrix connection manager starts a context's connection to its Citrix server (ContextServerManager.StartServer):
        // a client listener initialized with the context's data and subscribed to the run's context server, its runtime ready;
        // the Citrix client itself does not start here.
        [Fact]
        public void ServerConnectionOfAContextGetsAClientListenerInitializedWithTheContextsData() => StudioStartTests.RunInOwnDomain(typeof(RuntimeRun), nameof(RuntimeRun.StartACitrixContextsServerConnection));
    }

    internal partial class RuntimeRun
    {
        public void StartACitrixContextsServerConnection()
        {
            var run = Run(out _);
            // the server that the run's context server manager keeps (ContextServerManager.CreateServer)
            run.GetInstance<IServerReferenceService>().StoreServer(Mock.Of<IRemotingServer>());
            // the native components' initialization registers Windows messages: Windows only
            run.AddService(typeof(IPnfInitializerService), Mock.Of<IPnfInitializerService>());
            var manager = run.GetInstance<ICitrixConnectionManagerService>();
            var data = new CitrixContextData { Name = "Claims", ContextUniqueId = "CitrixContext-1", UniqueId = "1", CitrixConnectionType = CitrixConnectionType.MetaFrame };

            try
            {
                manager.StartConnectionToServer(data);

                var listener = Assert.IsType<ClientCitrixListener>(manager.GetCitrixListener(data.UniqueId));
                Assert.Same(data, listener.ContextData);
                Assert.True(listener.IsClient && listener.CitrixRuntimeReady.IsSet);
                Assert.False(listener.IsConnected);
            }
            finally
            {
                // its connector form's thread ends with it, before the domain goes
                manager.StopAllCitrixConnections();
            }
        }
    }
}
