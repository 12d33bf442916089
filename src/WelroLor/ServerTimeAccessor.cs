/*
 * Returns the MainProcess ServerTimeProvider's estimate, looking it up again on each read.
 */
using System;

namespace WelroLor
{
    public sealed class ServerTimeAccessor : IServerTimeProvider
    {
        public DateTime ServerTimeEstimation { get { return Rendavio.SingletonMonoBehaviour<MainProcess>.Instance.ServerTimeProvider.ServerTimeEstimation; } }
    }
}
