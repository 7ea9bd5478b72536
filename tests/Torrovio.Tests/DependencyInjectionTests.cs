using System;
using Torrovio.Shared;
using Torrovio.Shared.DependencyInjection;
using Torrovio.RpaService.Common;
using Xunit;

namespace Torrovio.Tests
{
    public class DependencyInjectionTests
    {
        public interface IA { }
        public interface IB { }
        public interface IGen<T> { }
        public interface IStubbed { int Count(out string name); string Name { get; } }
        public class A : IA, IB, IDisposable { public bool Disposed; public void Dispose() { Disposed = true; } }
        public class A2 : IA { }
        public class Gen<T> : IGen<T> { }
        public class NeedsB { public readonly IB B; public readonly bool Greedy; public NeedsB() { } public NeedsB(IB b) { B = b; Greedy = true; } }
        public class WithDefault { public readonly int N; public WithDefault(IA a, int n = 7) { N = n; } }
        public class Loop1 { public Loop1(Loop2 l) { } }
        public class Loop2 { public Loop2(Loop1 l) { } }

        [Fact]
        public void FirstRegistrationStaysUnlessReplacedAndCoreServicesKeepWhatIsThere()
        {
            var container = new DIContainer();
            container.AddSingleton<IA, A>();
            container.AddTransient<IA, A2>();
            Assert.IsType<A>(container.GetInstance<IA>());
            container.ReplaceTransient<IA, A2>();
            Assert.IsType<A2>(container.GetInstance<IA>());

            container.AddSingleton<IFileService>(() => null, false);
            container.RegisterCoreServices();
            Assert.True(container.Registered);
            Assert.Null(container.GetInstance<IFileService>());
            Assert.True(container.IsAdded<IWaitService>());
        }

        [Fact]
        public void SingletonsAreSharedTransientsAreNotAndOwnedOnesAreDisposed()
        {
            var container = new DIContainer();
            container.AddSingleton(new[] { typeof(IA), typeof(IB) }, typeof(A));
            container.AddTransient<Gen<int>>();
            var shared = new A();
            container.AddSingleton<A>(() => shared, false);

            var a = (A)container.GetInstance<IA>();
            Assert.Same(a, container.GetInstance<IB>());
            Assert.NotSame(container.GetInstance<Gen<int>>(), container.GetInstance<Gen<int>>());

            container.GetInstance<A>();
            container.Dispose();
            Assert.True(a.Disposed);
            Assert.False(shared.Disposed);
        }

        [Fact]
        public void ConstructorIsTheLargestOneThatCanBeResolved()
        {
            var container = new DIContainer();
            Assert.False(container.GetInstance<NeedsB>().Greedy);
            container.AddSingleton<IB, A>();
            container.ResolveDependencies();
            Assert.True(container.GetInstance<NeedsB>().Greedy);

            container.AddSingleton<IA, A>();
            Assert.Equal(7, container.GetInstance<WithDefault>().N);

            container.AddTransient(typeof(IGen<>), typeof(Gen<>));
            Assert.IsType<Gen<string>>(container.GetInstance<IGen<string>>());
        }

        [Fact]
        public void MissingAndCircularDependenciesFailWithTheResolutionException()
        {
            var container = new DIContainer();
            Assert.Throws(container.GetResolutionExceptionType(), () => container.GetInstance<IA>());
            Assert.Null(container.TryGetInstance<IA>());
            Assert.Null(container.GetService(typeof(IA)));
            Assert.Throws<DIResolutionException>(() => container.GetInstance<WithDefault>());
            Assert.Throws<DIResolutionException>(() => container.GetInstance<Loop1>());
        }

        [Fact]
        public void ScopedContainerFallsBackOnItsParentAndOwnsItsOwn()
        {
            var root = new DIContainer();
            root.AddSingleton<IA, A>();
            var scope = root.GetInstance<IDIContainerFactory>().CreateScopedContainer();

            Assert.True(root.Primary);
            Assert.False(scope.Primary);
            Assert.Same(root.GetInstance<IA>(), scope.GetInstance<IA>());
            Assert.False(scope.IsAdded<IA>());
            Assert.Same(scope, scope.GetInstance<IDIContainer>());

            scope.AddSingleton<IA, A2>();
            Assert.IsType<A2>(scope.GetInstance<IA>());
            Assert.IsType<A>(root.GetInstance<IA>());

            var standalone = root.GetInstance<IDIContainerFactory>().CreateContainer(new System.ComponentModel.Design.ServiceContainer());
            Assert.Null(standalone.TryGetInstance<IA>());
        }

        [Fact]
        public void StubAnswersDefaults()
        {
            var container = new DIContainer();
            container.StubSingleton<IStubbed>();
            var stub = container.GetInstance<IStubbed>();
            Assert.Same(stub, container.GetInstance<IStubbed>());
            Assert.Equal(0, stub.Count(out var name));
            Assert.Null(name);
            Assert.Null(stub.Name);
        }

        [Fact]
        public void RpaServiceStartupBuildsItsServicesAndLogger()
        {
            // as RpaServiceProgram.Main starts
            var container = new DIContainer();
            container.AddSingleton(() => new ContainerRegistrationService(container));
            container.GetInstance<ContainerRegistrationService>().RegisterCommonServices();

            var logger = container.GetInstance<ILogger>();
            try
            {
                Assert.True(logger.Initialized);
                Loggers.Info("service started");
                logger.Dispose();
                Assert.Matches(@"Info\t\| .* \| .*service started", System.IO.File.ReadAllText(logger.LogFileName));
            }
            finally
            {
                logger.Dispose();
                System.IO.File.Delete(logger.LogFileName);
            }
        }
    }
}
