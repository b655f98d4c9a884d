// Replacement of the interception library (Microsoft.Practices.Unity.InterceptionExtension, not
// served), with what the importer's interception behaviours use: a transparent proxy of a
// MarshalByRefObject class that hands every call on it to the behaviours.
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.Remoting.Messaging;
using System.Runtime.Remoting.Proxies;

namespace Microsoft.Practices.Unity.InterceptionExtension
{
    /// <summary>Gives the behaviour after the calling one, or null after the last.</summary>
    public delegate IInterceptionBehavior GetNextInterceptionBehaviorDelegate();

    public interface IMethodReturn
    {
        object ReturnValue { get; }
    }

    public interface IMethodInvocation
    {
        MethodBase MethodBase { get; }
        object[] Arguments { get; }
        IMethodReturn CreateMethodReturn(object returnValue);
    }

    public interface IInterceptionBehavior
    {
        bool WillExecute { get; }
        IEnumerable<Type> GetRequiredInterfaces();
        IMethodReturn Invoke(IMethodInvocation input, GetNextInterceptionBehaviorDelegate getNext);
    }

    public static class Intercept
    {
        /// <summary>Every call on the result goes to the first behaviour.</summary>
        public static T ThroughProxy<T>(T target, TransparentProxyInterceptor interceptor, IInterceptionBehavior[] behaviors) where T : MarshalByRefObject
        {
            return (T)interceptor.CreateProxy(typeof(T), behaviors);
        }
    }

    public class TransparentProxyInterceptor
    {
        internal object CreateProxy(Type type, IInterceptionBehavior[] behaviors)
        {
            return new InterceptingProxy(type, behaviors).GetTransparentProxy();
        }

        private class MethodInvocation : IMethodInvocation, IMethodReturn
        {
            public MethodBase MethodBase { get; set; }
            public object[] Arguments { get; set; }
            public object ReturnValue { get; private set; }

            public IMethodReturn CreateMethodReturn(object returnValue)
            {
                ReturnValue = returnValue;
                return this;
            }
        }

        private class InterceptingProxy : RealProxy
        {
            private readonly IInterceptionBehavior[] behaviors;

            public InterceptingProxy(Type type, IInterceptionBehavior[] behaviors) : base(type)
            {
                this.behaviors = behaviors;
            }

            /// <summary>A null return of a value-typed member becomes its default.</summary>
            public override IMessage Invoke(IMessage msg)
            {
                IMethodCallMessage call = (IMethodCallMessage)msg;
                int next = 1;
                GetNextInterceptionBehaviorDelegate getNext = () => next < behaviors.Length ? behaviors[next++] : null;
                try
                {
                    object value = behaviors[0].Invoke(new MethodInvocation { MethodBase = call.MethodBase, Arguments = call.Args }, getNext).ReturnValue;
                    Type returnType = ((MethodInfo)call.MethodBase).ReturnType;
                    if (value == null && returnType.IsValueType && returnType != typeof(void))
                    {
                        value = Activator.CreateInstance(returnType);
                    }
                    return new ReturnMessage(value, null, 0, call.LogicalCallContext, call);
                }
                catch (Exception e)
                {
                    return new ReturnMessage(e, call);
                }
            }
        }
    }
}
