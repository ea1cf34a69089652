// Stand-in for Microsoft.Xna.Framework.GamerServices (Xbox LIVE sign-in, the guide and the marketplace,
// which are not rebuilt here). The game is unpaid: IsTrialMode answers true, and only a test's own call
// (SimulatePaid, internal to the game and its tests) changes that. Nobody signs in; a test may sign a
// gamer in. A message box completes at once with its focus button and writes its title and text to
// standard output. The storage-device selector completes at once with a device for that controller.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Threading;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Storage;

namespace Microsoft.Xna.Framework.GamerServices
{
    public enum MessageBoxIcon { None, Error, Warning, Alert }

    public static class Guide
    {
        static bool paid;

        public static bool IsTrialMode { get { return !paid; } }

        public static bool IsVisible { get { return false; } }

        /// <summary>For tests only: answers the trial check as paid (true) or unpaid (false).</summary>
        internal static void SimulatePaid(bool value) { paid = value; }

        public static void ShowSignIn(int paneCount, bool onlineOnly) { }

        public static void ShowMarketplace(PlayerIndex player)
        {
            Console.WriteLine("Marketplace (controller " + ((int)player + 1) + "): nothing can be bought here.");
        }

        public static IAsyncResult BeginShowStorageDeviceSelector(PlayerIndex player, AsyncCallback callback, object state)
        {
            return Complete(new GuideResult(state, new StorageDevice(player)), callback);
        }

        public static StorageDevice EndShowStorageDeviceSelector(IAsyncResult result)
        {
            return (StorageDevice)End<StorageDevice>(result);
        }

        public static IAsyncResult BeginShowMessageBox(PlayerIndex player, string title, string text, IEnumerable<string> buttons,
            int focusButton, MessageBoxIcon icon, AsyncCallback callback, object state)
        {
            Console.WriteLine("[" + title + "] " + text.Replace("\n\n", " ") + " [" + string.Join(" / ", buttons) + "]");
            return Complete(new GuideResult(state, (int?)focusButton), callback);
        }

        public static int? EndShowMessageBox(IAsyncResult result)
        {
            return (int?)End<int>(result);
        }

        static IAsyncResult Complete(GuideResult result, AsyncCallback callback)
        {
            if (callback != null) callback(result);
            return result;
        }

        static object End<T>(IAsyncResult result)
        {
            GuideResult guideResult = result as GuideResult;
            if (guideResult == null || !(guideResult.Value is T))
                throw new ArgumentException("The result was not returned by the matching Begin call.");
            return guideResult.Value;
        }

        class GuideResult : IAsyncResult
        {
            public readonly object Value;
            readonly object state;
            public GuideResult(object state, object value) { this.state = state; Value = value; }
            public object AsyncState { get { return state; } }
            public WaitHandle AsyncWaitHandle { get { return new ManualResetEvent(true); } }
            public bool CompletedSynchronously { get { return true; } }
            public bool IsCompleted { get { return true; } }
        }
    }

    public class Gamer
    {
        internal static readonly List<SignedInGamer> signedIn = new List<SignedInGamer>();
        static readonly ReadOnlyCollection<SignedInGamer> signedInGamers = new ReadOnlyCollection<SignedInGamer>(signedIn);

        public static ReadOnlyCollection<SignedInGamer> SignedInGamers { get { return signedInGamers; } }

        public string Gamertag { get; protected set; }
    }

    public class GamerPrivileges
    {
        public bool AllowPurchaseContent { get; internal set; }
    }

    public class GamerProfile
    {
        public Texture2D GamerPicture { get; internal set; }
    }

    public class SignedInGamer : Gamer
    {
        readonly GamerProfile profile = new GamerProfile();

        public PlayerIndex PlayerIndex { get; private set; }

        public GamerPrivileges Privileges { get; private set; }

        public GamerProfile GetProfile() { return profile; }

        /// <summary>For tests only: signs a gamer in on a controller, with a picture.</summary>
        internal static SignedInGamer SignIn(PlayerIndex player, string gamertag, Texture2D picture)
        {
            SignedInGamer gamer = new SignedInGamer { Gamertag = gamertag, PlayerIndex = player, Privileges = new GamerPrivileges() };
            gamer.profile.GamerPicture = picture;
            signedIn.Add(gamer);
            return gamer;
        }

        /// <summary>For tests only: signs everybody out.</summary>
        internal static void SignOutAll() { signedIn.Clear(); }
    }

    public class GamerServicesComponent : GameComponent
    {
        public GamerServicesComponent(Game game) : base(game) { }
    }
}
