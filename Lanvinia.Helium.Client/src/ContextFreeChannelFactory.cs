using System;
using System.Reflection;
using System.Runtime.Remoting;
using System.Runtime.Remoting.Messaging;
using System.Runtime.Remoting.Proxies;
using System.ServiceModel;
using System.ServiceModel.Description;
using System.Threading;
using Lanvinia.Helium.Common;

namespace Lanvinia.Helium.Client
{
    /// <summary>
    /// Makes channels whose calls run without the caller's synchronization context. Under Mono a
    /// synchronous call made on the UI thread otherwise waits for work that the channel posts back
    /// to that same thread, and hangs until it times out.
    /// </summary>
    class ContextFreeChannelFactory : ChannelFactory<IHeliumService>
    {
        public ContextFreeChannelFactory(ServiceEndpoint endpoint) : base(endpoint)
        {
        }

        public override IHeliumService CreateChannel(EndpointAddress address, Uri via)
        {
            return (IHeliumService)new Channel(base.CreateChannel(address, via)).GetTransparentProxy();
        }

        private class Channel : RealProxy, IRemotingTypeInfo
        {
            private readonly object channel;

            public Channel(object channel) : base(typeof(IHeliumService))
            {
                this.channel = channel;
            }

            public string TypeName { get; set; }

            public bool CanCastTo(Type fromType, object o)
            {
                return fromType.IsInstanceOfType(channel);
            }

            public override IMessage Invoke(IMessage message)
            {
                IMethodCallMessage call = (IMethodCallMessage)message;
                SynchronizationContext context = SynchronizationContext.Current;
                SynchronizationContext.SetSynchronizationContext(null);
                try
                {
                    return new ReturnMessage(call.MethodBase.Invoke(channel, call.Args), null, 0, call.LogicalCallContext, call);
                }
                catch (TargetInvocationException ex)
                {
                    return new ReturnMessage(ex.InnerException, call);
                }
                finally
                {
                    SynchronizationContext.SetSynchronizationContext(context);
                }
            }
        }
    }
}
