// Stand-in for the in-house chassis: base class of a hosted service started and stopped by ServiceProgram.
using System;
using System.Threading;
using System.Threading.Tasks;

namespace Braroro.Elvovia.TC.Libs.Abstractions.ServiceHosting
{
    public abstract class HostedServiceBase : IDisposable
    {
        protected HostedServiceBase()
        {
        }

        // Returns ExecuteAsync's task when it completes at once, otherwise lets it run on.
        public Task StartAsync(CancellationToken cancellationToken)
        {
            var task = this.ExecuteAsync(cancellationToken);
            return task.IsCompleted ? task : Task.CompletedTask;
        }

        public virtual Task StopAsync(CancellationToken cancellationToken)
        {
            return Task.CompletedTask;
        }

        public void Dispose()
        {
            this.Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected abstract Task ExecuteAsync(CancellationToken cancellationToken);

        protected virtual void Dispose(bool disposing)
        {
        }
    }
}
