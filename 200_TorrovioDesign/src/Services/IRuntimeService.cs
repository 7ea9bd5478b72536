/*
 * Declares control of a runtime. It can start with or without a debugger or an external runtime,
 * or for chosen design components and an automation. It can also stop, run a test, and fetch
 * services, optionally for a context id.
 */
using System;
using System.Collections.Generic;
using Torrovio.RaltaRix.Models;
using Torrovio.Runtime.Core;
using Torrovio.Shared;
using RaltaRix.Design;

namespace Torrovio.Design.Services;

public interface IRuntimeService
{
    IDIContainer RuntimeContainer { get; }
    bool IsRunning { get; }
    bool IsRunningExternal { get; }

    event TestCompletionHandler TestCompleted;
    event EventHandler Stopped;

    void Start(bool attachDebugger);
    void Start(bool attachDebugger, bool startExternalRuntime, RuntimeStartArguments runtimeStartArguments);
    /// <summary>
    /// This overload names the design components and the automation to run, and flags whether it is
    /// a test run.
    /// </summary>
    void Start(IEnumerable<ComponentIdentity> designCompIds, ComponentIdentity automationId, bool attachDebugger, bool runningTest, bool startExternalRuntime);
    void Stop();
    void StopRuntime(TestResult testResult);

    void RunTest(ComponentIdentity automationId, TestRunConfig testRunConfig, Object[] paramValues, bool showUI);

    T GetRuntimeService<T>(string contextId = null);
}
