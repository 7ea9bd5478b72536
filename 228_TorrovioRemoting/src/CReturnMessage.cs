/*
 * Holds the call message and return message of a remoted method call as plain property bags.
 * TorrovioMethodCall starts with an empty Properties dictionary. ReturnMessage is built either
 * from a result with out arguments or from an exception. In both cases it copies the type name,
 * method name and Properties reference from the originating call when one is given, so the reply
 * shares the call's dictionary instance.
 */
using System;
using System.Collections;
using System.Collections.Generic;

namespace Torrovio.Remoting
{
    #region TorrovioMethodCall

    public class TorrovioMethodCall : IMethodCallMessage
    {
        public TorrovioMethodCall()
        {
            Properties = new Dictionary<string, object>();
        }

        #region IMethodCallMessage Members

        public System.Reflection.MethodBase MethodBase { get; set; }

        public LogicalCallContext LogicalCallContext { get; set; }

        public object[] InArgs { get; set; }

        #endregion

        #region IMethodMessage Members

        public string MethodName { get; set; }

        public string TypeName { get; set; }

        public int ArgCount { get; set; }

        public object[] Args { get; set; }

        #endregion

        #region IMessage Members

        public IDictionary Properties { get; set; }

        #endregion
    }

    #endregion

    public class ReturnMessage : IMethodReturnMessage
    {
        public ReturnMessage(object ret, object[] outArgs, int outArgsCount, LogicalCallContext callCtx, IMethodCallMessage mcm)
        {
            ReturnValue = ret;
            Args = outArgs;
            ArgCount = outArgsCount;
            // Without a call message, the names and Properties stay null.
            if (mcm != null)
            {
                TypeName = mcm.TypeName;
                MethodName = mcm.MethodName;
                Properties = mcm.Properties;
            }
        }

        public ReturnMessage(Exception e, IMethodCallMessage mcm)
        {
            // In this failure form there is no return value and there are no arguments, and
            // ArgCount is 0.
            Exception = e;
            ReturnValue = null;
            Args = null;
            ArgCount = 0;
            if (mcm != null)
            {
                TypeName = mcm.TypeName;
                MethodName = mcm.MethodName;
                Properties = mcm.Properties;
            }
        }

        #region IMethodReturnMessage Members

        public IDictionary Properties { get; set; }

        public string MethodName { get; set; }

        public string TypeName { get; set; }

        public int ArgCount { get; set; }

        public object[] Args { get; set; }

        public object ReturnValue { get; set; }

        public Exception Exception { get; set; }

        #endregion
    }

    public sealed class LogicalCallContext
    {
    }
}
