/*
 * Keeps at most one current CancellationTokenSource: GetNew cancels and drops the previous one
 * before creating another, Cancel cancels and forgets it, and IsValid reports whether one exists
 * and is not yet cancelled.
 */
namespace Braroro.Elvovia.TC.Omnia.ScatsAdapter
{
    using System;
    using System.Threading;

    public class SingleToken
    {
        private CancellationTokenSource token;

        public CancellationTokenSource GetNew()
        {
            Cancel();
            token = new CancellationTokenSource();

            return token;
        }

        public void Cancel()
        {
            // ObjectDisposedException is ignored so a source disposed elsewhere can still be
            // dropped.
            try
            {
                token?.Cancel();
            }
            catch (ObjectDisposedException)
            {
            }

            token = null;
        }

        public bool IsValid()
        {
            var valid = false;

            try
            {
                if (token != null)
                {
                    valid = !token.IsCancellationRequested;
                }
            }
            catch (ObjectDisposedException)
            {
            }

            return valid;
        }
    }
}
