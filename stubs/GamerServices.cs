/*
 * Stand-in for Microsoft.Xna.Framework.GamerServices, which MonoGame does not have. It holds only the
 * members the game calls: the Guide always answers trial mode and is never visible, its storage-device
 * selector completes at once with the device kept under the user's local data folder, and every
 * controller has a signed-in, non-guest gamer.
 */
using System;
using System.Threading;
using Microsoft.Xna.Framework.Storage;

namespace Microsoft.Xna.Framework.GamerServices
{
    public static class Guide
    {
        // Trial (unpaid) always; no setter, so only test code can switch it through reflection.
        private static bool isTrialMode = true;

        public static bool IsTrialMode
        {
            get { return isTrialMode; }
        }

        public static bool IsVisible
        {
            get { return false; }
        }

        public static IAsyncResult BeginShowStorageDeviceSelector(PlayerIndex player, AsyncCallback callback, object state)
        {
            IAsyncResult result = new CompletedResult(state);
            if (callback != null)
                callback(result);
            return result;
        }

        public static StorageDevice EndShowStorageDeviceSelector(IAsyncResult result)
        {
            return new StorageDevice(System.IO.Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData, Environment.SpecialFolderOption.Create), "Relativity"));
        }

        private class CompletedResult : IAsyncResult
        {
            private object state;
            private WaitHandle waitHandle = new ManualResetEvent(true);

            public CompletedResult(object state)
            {
                this.state = state;
            }

            public object AsyncState { get { return state; } }
            public WaitHandle AsyncWaitHandle { get { return waitHandle; } }
            public bool CompletedSynchronously { get { return true; } }
            public bool IsCompleted { get { return true; } }
        }
    }

    public abstract class Gamer
    {
        private static SignedInGamerCollection signedInGamers = new SignedInGamerCollection();

        public static SignedInGamerCollection SignedInGamers
        {
            get { return signedInGamers; }
        }
    }

    public sealed class SignedInGamer : Gamer
    {
        public bool IsGuest
        {
            get { return false; }
        }
    }

    public sealed class SignedInGamerCollection
    {
        private SignedInGamer gamer = new SignedInGamer();

        public SignedInGamer this[PlayerIndex index]
        {
            get { return gamer; }
        }
    }
}
