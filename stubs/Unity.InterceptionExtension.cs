// Replacement of the interception library (Microsoft.Practices.Unity.InterceptionExtension, not
// served), with what the importer's interception behaviours use: a transparent proxy over a
// MarshalByRefObject that hands every call on it to the behaviours.
using System;
using System.Collections.Generic;
using System.Linq;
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
        /// <summary>Behaviours that will not execute are left out; with none left, calls reach the
        /// target.</summary>
        public static T ThroughProxy<T>(T target, TransparentProxyInterceptor interceptor, IInterceptionBehavior[] behaviors) where T : MarshalByRefObject
        {
            return (T)interceptor.CreateProxy(typeof(T), target, behaviors.Where(b => b.WillExecute).ToArray());
        }
    }

    public class TransparentProxyInterceptor
    {
        internal object CreateProxy(Type type, MarshalByRefObject target, IInterceptionBehavior[] behaviors)
        {
            return new InterceptingProxy(type, target, behaviors).GetTransparentProxy();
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
            private readonly MarshalByRefObject target;
            private readonly IInterceptionBehavior[] behaviors;

            public InterceptingProxy(Type type, MarshalByRefObject target, IInterceptionBehavior[] behaviors) : base(type)
            {
                this.target = target;
                this.behaviors = behaviors;
            }

            /// <summary>A null return of a value-typed member becomes its default.</summary>
            public override IMessage Invoke(IMessage msg)
            {
                IMethodCallMessage call = (IMethodCallMessage)msg;
                if (behaviors.Length == 0)
                {
                    return System.Runtime.Remoting.RemotingServices.ExecuteMessage(target, call);
                }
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
