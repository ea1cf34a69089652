/*
 * Keeps a map from player name to a storage device chosen through the Guide, and reads and writes
 * each player's saved stats and replay files on that device. Callers poll PollDeviceReady each
 * frame until it returns 1, which binds the chosen device to the name. The load and save methods
 * then open containers on that device, and most storage and XML failures are caught and reported
 * as false. PollDeviceReady and PollConfirmationReady share one pending Guide result and one
 * request flag, so one must finish before the other can start a new box. Stats live in one XML
 * record per device, and replays live in a container per name and slot that holds two halves.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Media;
using DorteNia.GameObjects;
using DorteNia.GameObjects.States;
using DorteNia.Utilities;
using Microsoft.Xna.Framework.Storage;
using System.Diagnostics;
using System.IO;
using System.Xml.Serialization;

namespace DorteNia.Utilities
{
    public class NewStorageManager
    {
        Game1 game;

        /// <summary>
        /// The one pending Guide operation, either a storage selector or a message box, which both
        /// poll methods check.
        /// </summary>
        IAsyncResult result;
        object stateobj;
        /// <summary>
        /// True from starting a Guide request until a poll collects its result; while it is set,
        /// neither poll method starts another request.
        /// </summary>
        bool PollDeviceRequested;

        /// <summary>
        /// Bound devices keyed by player name. Entries are added or replaced only by
        /// PollDeviceReady and removed only there or in UnbindDevice.
        /// </summary>
        Dictionary<String, StorageDevice> device;
        public NewStorageManager(Game1 g)
        {
            game = g;
            device = new Dictionary<String,StorageDevice>();
        }

        /// <summary>
        /// True as soon as a name has an entry, even if that device has since been disconnected;
        /// IsPlayerDeviceReady also checks the device itself.
        /// </summary>
        public bool DoesPlayerDeviceExist(string name)
        {
            if (!device.ContainsKey(name)) return false;
            return true;
        }

        /// <summary>
        /// Ready means bound, non-null and connected. A device unplugged after selection fails here
        /// even though its entry remains.
        /// </summary>
        public bool IsPlayerDeviceReady(string name)
        {
            if (!device.ContainsKey(name)) return false;            
            if (device[name] == null) return false;
            if (!device[name].IsConnected) return false;
            return true;
        }

        /// <summary>
        /// Forgets the binding so the next PollDeviceReady for this name opens the selector again;
        /// unknown names are ignored.
        /// </summary>
        public void UnbindDevice(string name)
        {
            if (device.ContainsKey(name))
                device.Remove(name);
        }

        /// <summary>
        /// Returns 1 when the name's device is bound and connected, and 0 while a selector is
        /// pending or could not start because the Guide is visible. Returns -1 when starting or
        /// ending the selector throws or the player cancels. Meant to be called repeatedly: the
        /// first call starts the selector and later calls pick up its result.
        /// </summary>
        public int PollDeviceReady(string name, int controller)
        {

            try
            {
                // If the device for this save file is not ready, initialize selecting the device
                if (!IsPlayerDeviceReady(name))
                {
                    // Starts at most one selector; while the Guide is already up or a request is
                    // pending, this call only checks the pending result below.
                    if (!Guide.IsVisible && !PollDeviceRequested)
                    {
                        game.myMenu = true;
                        // The selector runs for the given controller index, so 0 is
                        // PlayerIndex.One. No callback is passed, so completion is seen only by
                        // polling result.IsCompleted.
                        result = Guide.BeginShowStorageDeviceSelector((PlayerIndex)(controller), null, stateobj);
                        PollDeviceRequested = true;
                        
                    }
                }
                // If all is ready, return true immediately
                else return 1;
            }
            catch
            {
                return -1;
            }

            // There is not a selected device on this save file yet, get one when we can!
            if (PollDeviceRequested && result.IsCompleted)
            {

                // Finish off our selection of the device
                PollDeviceRequested = false;
                // The flag is already cleared, so a throwing EndShowStorageDeviceSelector still
                // leaves the manager free to start a new selector on the next call.
                StorageDevice returnedDevice = null;

                try
                {
                    returnedDevice = Guide.EndShowStorageDeviceSelector(result);
                }
                catch
                {
                    return -1;
                }

                // Return our result of the calling function
                if (returnedDevice == null)
                    return -1;
                else
                {
                    // Rebinding replaces any earlier device for the name; Dictionary.Add alone
                    // would throw on a duplicate key.
                    if (device.ContainsKey(name))
                        device.Remove(name);
                    device.Add(name,returnedDevice);
                    return 1;
                }
            }

            // Reached when the Guide was visible before a request could start, or when the request
            // has not completed yet.
            return 0;
        }

        /// <summary>
        /// Loads the single record from SavedPlayers.sav in the name's DorteNia container into
        /// featCounts. Returns true only when that record belongs to this name and has feats. A
        /// missing file, unreadable XML, another player's record or null feats set game.Handicap to
        /// -1 and game.tutorialMode to true and return false. Only a failure to open the container
        /// returns false without touching those fields.
        /// </summary>
        internal bool GetPlayerStats(string name, ref int[] featCounts)
        {
            StorageContainer container = null;
            try
            {
                // A name with no entry makes device[name] throw, and the catch turns that into
                // false.
                container = device[name].OpenContainer("DorteNia");            
            }
            catch
            {
                return false;
            }

            string filename;

            try
            {
                filename = Path.Combine(container.Path, "SavedPlayers.sav");

                if (!File.Exists(filename))
                {
                    // If not, does not exist
                    try
                    {
                        container.Dispose();
                    }
                    catch { }
                    game.tutorialMode = true;
                    game.Handicap = -1;
                    return false;
                }
            }
            catch
            {
                game.Handicap = -1;
                game.tutorialMode = true;
                return false;
            }

            // Cleared before reading, so the caller's array is null on every failure after this
            // point; earlier failures leave it as passed in.
            featCounts = null;

            FileStream file = null;


            try
            {
                file = File.Open(filename, FileMode.Open, FileAccess.Read);

                XmlSerializer serializer = new XmlSerializer(typeof(SavePlayerData));

                SavePlayerData data = (SavePlayerData)serializer.Deserialize(file);

                // The file holds one player's record, so a different name reads as no data for
                // this player.
                if (data.PlayerName == name)
                {
                    featCounts = data.Feats;
                    // Only a matching record clears game.FirstTime.
                    game.FirstTime = false;
                }
                else
                {
                    featCounts = null;
                }
            }
            catch
            {
                featCounts = null;
                // file is still null when File.Open threw, so Close throws there and the inner
                // catch still disposes the container.
                try
                {
                    file.Close();
                    container.Dispose();
                }
                catch
                {
                    try
                    {
                        container.Dispose();
                    }
                    catch { }
                }
                game.Handicap = -1;
                game.tutorialMode = true;
                return false;
            }

            // Close the file. 
            try
            {
                // Same nested pattern as the error path: if closing throws, the container is still
                // disposed.
                file.Close();
                container.Dispose();
            }
            catch
            {
                try
                {
                    container.Dispose();
                }
                catch { }
            }

            // A matching record whose Feats element was absent deserializes with a null array and
            // ends up here as well.
            if (featCounts == null)
            {
                game.Handicap = -1;
                game.tutorialMode = true;
                return false;
            }

            return true;
        }

        /// <summary>
        /// The XML layout of SavedPlayers.sav, written field by field by XmlSerializer.
        /// SavePlayerStats writes Feats with 40 entries and each Highest array with 20, indexed by
        /// the mode-by-handicap slot. Mode 1 maps to HighestAIVM, 2 to HighestDD, 3 to HighestGR
        /// and any other value to HighestVM.
        /// </summary>
        [Serializable]
        public struct SavePlayerData
        {
            public string PlayerName;
            public int[] Feats;
            public int[] HighestVM;
            public int[] HighestAIVM;
            public int[] HighestDD;
            public int[] HighestGR;
        }


        /// <summary>
        /// Reads the same record as GetPlayerStats and hands back one whole Highest array for the
        /// mode, which the caller indexes by slot. Unlike GetPlayerStats, it leaves the game's
        /// handicap and tutorial fields untouched on failure. highest stays as passed in when the
        /// container or file cannot be opened.
        /// </summary>
        internal bool GetPlayerHighest(string name, int mode, ref int[] highest)
        {
            StorageContainer container = null;
            try
            {
                container = device[name].OpenContainer("DorteNia");
            }
            catch
            {
                return false;
            }

            string filename;

            try
            {
                filename = Path.Combine(container.Path, "SavedPlayers.sav");

                if (!File.Exists(filename))
                {
                    // If not, does not exist
                    try
                    {
                        container.Dispose();
                    }
                    catch { }
                    return false;
                }
            }
            catch
            {
                return false;
            }

            highest = null;

            FileStream file = null;
            try
            {
                file = File.Open(filename, FileMode.Open, FileAccess.Read);

                XmlSerializer serializer = new XmlSerializer(typeof(SavePlayerData));

                SavePlayerData data = (SavePlayerData)serializer.Deserialize(file);

                if (data.PlayerName == name)
                {
                    // Same mode mapping as SavePlayerStats, so a value saved under mode 2 is read
                    // back from HighestDD.
                    switch (mode)
                    {
                        case 1: highest = data.HighestAIVM; break;
                        case 2: highest = data.HighestDD; break;
                        case 3: highest = data.HighestGR; break;
                        default: highest = data.HighestVM; break;
                    }
                }
                else
                {
                    highest = null;
                }
            }
            catch
            {
                highest = null;
                try
                {
                    file.Close();
                    container.Dispose();
                }
                catch
                {
                    try
                    {
                        container.Dispose();
                    }
                    catch { }
                }
                return false;
            }

            // Close the file. 
            try
            {
                file.Close();
                container.Dispose();
            }
            catch
            {
                try
                {
                    container.Dispose();
                }
                catch { }
            }

            if (highest == null)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Merges this session's results into the saved record and rewrites the whole file. player
        /// indexes the gameplay score and gold arrays, and modeXhandicap must be 0 to 19.
        /// </summary>
        public bool SavePlayerStats(int player, string name, int mode, int modeXhandicap)
        {
            // Stays default, with a null name and null arrays, when the file is absent or
            // unreadable, which makes the record count as a new player below.
            SavePlayerData oldData = new SavePlayerData();
            StorageContainer container = null;

            try
            {
                container = device[name].OpenContainer("DorteNia");
            }
            catch
            {
                return false;
            }
            string filename = Path.Combine(container.Path, "SavedPlayers.sav");
            FileStream file = null;
            if (File.Exists(filename))
            {
                try
                {
                    file = File.Open(filename, FileMode.Open, FileAccess.Read);
                    XmlSerializer oldserializer = new XmlSerializer(typeof(SavePlayerData));
                    oldData = (SavePlayerData)oldserializer.Deserialize(file);
                    file.Close();
                }
                catch
                {
                    // The file is closed, so the save below can overwrite it.
                    if (file != null) file.Close();
                }
            }

            // Used only to pass the first 20 session feat counts through GetFeatCompleted before
            // they are stored.
            FeatManager FM = new FeatManager(game);

            SavePlayerData newData = new SavePlayerData();
            bool oldPlayer = false;
            // The check sits in a try because a default record's null arrays throw on Length, and
            // the catch leaves oldPlayer false. It checks only the name and the lengths of Feats
            // and HighestGR.
            try
            {
                if (oldData.PlayerName == name && oldData.Feats.Length == 40 && oldData.HighestGR.Length == 20) oldPlayer = true;
            }
            catch
            {
            }
            newData = new SavePlayerData();
            newData.PlayerName = name;
            newData.Feats = new int[40];
            newData.HighestVM = new int[20];
            newData.HighestAIVM = new int[20];
            newData.HighestDD = new int[20];
            newData.HighestGR = new int[20];
            if (oldPlayer)
            {
                // The old Highest arrays are reused by reference and updated in place, which keeps
                // every slot other than modeXhandicap.
                newData.HighestAIVM = oldData.HighestAIVM;
                newData.HighestDD = oldData.HighestDD;
                newData.HighestGR = oldData.HighestGR;
                newData.HighestVM = oldData.HighestVM;
                // Keeps the better of the stored and the new value; for example, mode 3, slot 5,
                // stored gold 120 and this session's 90 leaves 120. Mode 2 reads Menu.NumBought
                // instead of gameplay data.
                switch (mode)
                {
                    case 1: newData.HighestAIVM[modeXhandicap] = Math.Max(((Gameplay)game.gameStates[GameState.Gameplay]).data.Score[player], oldData.HighestAIVM[modeXhandicap]); break;
                    case 2: newData.HighestDD[modeXhandicap] = Math.Max(((Menu)game.gameStates[GameState.Menu]).NumBought, oldData.HighestDD[modeXhandicap]); break;
                    case 3: newData.HighestGR[modeXhandicap] = Math.Max(((Gameplay)game.gameStates[GameState.Gameplay]).data.Gold[player], oldData.HighestGR[modeXhandicap]); break;
                    default: newData.HighestVM[modeXhandicap] = Math.Max(((Gameplay)game.gameStates[GameState.Gameplay]).data.Score[player], oldData.HighestVM[modeXhandicap]); break;
                }

                // Feats 0 to 19 stay unchanged in single-player games; otherwise each adds
                // GetFeatCompleted of this session's count. Sums are capped at 999999999, so
                // 999999990 plus 15 stores 999999999.
                for (int i = 0; i < 20; i++)
                {
                    if (game.singlePlayer)
                    {
                        newData.Feats[i] = oldData.Feats[i];
                    }
                    else
                    {
                        // This session's counts are found through PlayerNameToPlayer(name).
                        newData.Feats[i] = Math.Min(oldData.Feats[i] + FM.GetFeatCompleted(i, game.FeatCounts[XBCInput.PlayerNameToPlayer(name)][i]), 999999999);
                    }
                }
                // Feats 20 to 39 add the raw session counts in every game type, with the same cap.
                for (int i = 20; i < 40; i++)
                {
                    newData.Feats[i] = Math.Min(oldData.Feats[i] + game.FeatCounts[XBCInput.PlayerNameToPlayer(name)][i], 999999999);
                }
            }
            else
            {
                // A new record starts from zeros and takes this session's value in its one slot
                // without any comparison.
                for (int i = 0; i < 20; i++)
                {
                    newData.HighestVM[i] = 0;
                    newData.HighestAIVM[i] = 0;
                    newData.HighestDD[i] = 0;
                    newData.HighestGR[i] = 0;
                }
                switch (mode)
                {
                    case 1: newData.HighestAIVM[modeXhandicap] = ((Gameplay)game.gameStates[GameState.Gameplay]).data.Score[player]; break;
                    case 2: newData.HighestDD[modeXhandicap] = ((Menu)game.gameStates[GameState.Menu]).NumBought; break;
                    case 3: newData.HighestGR[modeXhandicap] = ((Gameplay)game.gameStates[GameState.Gameplay]).data.Gold[player]; break;
                    default: newData.HighestVM[modeXhandicap] = ((Gameplay)game.gameStates[GameState.Gameplay]).data.Score[player]; break;
                }

                // Unlike the merge branch, GetFeatCompleted is applied here whether or not
                // singlePlayer is set.
                for (int i = 0; i < 20; i++)
                {
                    // For a new record the per-player index comes from matching the name against
                    // Player1Name. The merge branch above uses PlayerNameToPlayer instead.
                    newData.Feats[i] = FM.GetFeatCompleted(i, game.FeatCounts[XBCInput.Player1Name == name ? XBCInput.PlayerNumber((int)XBCInput.Player1) : XBCInput.PlayerNumber((int)XBCInput.Player2)][i]);
                }
                // Feats 20 to 39 store the raw session counts with no cap.
                for (int i = 20; i < 40; i++)
                {
                    newData.Feats[i] = game.FeatCounts[XBCInput.Player1Name == name ? XBCInput.PlayerNumber((int)XBCInput.Player1) : XBCInput.PlayerNumber((int)XBCInput.Player2)][i];
                }
            }

            // The whole file is rewritten with only this record, so another name's record in this
            // container is replaced.
            file = null;


            try
            {
                // Open up a file. FileMode.Create makes a new one or overwrites an existing one.
                file = File.Open(filename, FileMode.Create);

                // Make a new XML serializer and give it the type to serialize
                XmlSerializer newserializer = new XmlSerializer(typeof(SavePlayerData));

                // Serialize the data and put the file stream on it. Now the file has it.
                newserializer.Serialize(file, newData);

                // Close the file. 
                file.Close();
                container.Dispose();
            }
            catch
            {
                // file is null when File.Open threw, so the inner catch still disposes the
                // container. A write that fails after FileMode.Create has opened the file returns
                // false and can leave that file truncated.
                try
                {
                    file.Close();
                    container.Dispose();
                }
                catch
                {
                    try
                    {
                        container.Dispose();
                    }
                    catch { }
                }
                return false;
            }
            return true;
        }


        /// <summary>
        /// Returns true whenever the name's device is ready, since DoSaveGame reports no result.
        /// Also clears PollDeviceRequested, the flag shared with both poll methods.
        /// </summary>
        public bool SaveReplay(int player, string name, int slot, string slotinfo)
        {

            // A name never bound, or a null or disconnected device, fails the save.
            if (!IsPlayerDeviceReady(name))
            {
                Trace.WriteLine("Fail to save replay data, no device");
                return false;
            }
            DoSaveGame(device[name], player, name, slot, slotinfo);
            PollDeviceRequested = false;                     

            return true;
        }

        void DoSaveGame(StorageDevice device, int player, string name, int slot, string slotinfo)
        {
        }

        /// <summary>
        /// Load the game from the StorageDevice.
        /// </summary>
        /// <returns>true if successfully loaded; false if the game was cancelled.</returns>
        public bool GetReplayData(string name, int slot, ref SaveReplayFieldData[][] data, ref SaveReplayPieceMoveData[][] data2)
        {
            if (!IsPlayerDeviceReady(name)) 
            {
                Trace.WriteLine("Fail to open replay data, no device");
                return false;
            }
            // data and data2 must already hold at least two slots, because halves 0 and 1 are
            // written into them in place. A failure partway through can leave half 0 filled while
            // false is returned.
            StorageContainer container;
            try
            {
                // Each name and slot has its own container; for example, name P1 and slot 2 open
                // DorteNiaReplay_P1_2.
                container = device[name].OpenContainer("DorteNiaReplay_" + name + "_" + slot.ToString());
            }
            catch
            {
                return false;
            }

            for (int i = 0; i < 2; i++)
            {
                // The half index is appended after 0001, so half 0 reads saveField00010.sav and
                // half 1 reads saveField00011.sav; the piece files follow the same pattern.
                string filename = Path.Combine(container.Path, "saveField0001" + (i).ToString() + ".sav");
                string filename2 = Path.Combine(container.Path, "savePiece0001" + (i).ToString() + ".sav");

                // Each half needs both files, and a missing one disposes the container and fails
                // the load.
                if (!File.Exists(filename)) 
                {
                    try
                    {
                        container.Dispose();
                    }
                    catch
                    {
                    }
                    return false;
                }

                FileStream file = null;

                try
                {
                    file = File.Open(filename, FileMode.Open, FileAccess.Read);

                    XmlSerializer serializer = new XmlSerializer(typeof(SaveReplayFieldData[]));

                    // A failed read closes the file and fails the whole load.
                    data[i] = (SaveReplayFieldData[])serializer.Deserialize(file);

                    file.Close();
                }
                catch
                {
                    if (file != null) file.Close();
                    try { container.Dispose(); } catch { }
                    return false;
                }


                if (!File.Exists(filename2))
                {
                    try
                    {
                        container.Dispose();
                    }
                    catch
                    {
                    }
                    return false;
                }

                try
                {
                    file = File.Open(filename2, FileMode.Open, FileAccess.Read);

                    XmlSerializer serializer = new XmlSerializer(typeof(SaveReplayPieceMoveData[]));

                    data2[i] = (SaveReplayPieceMoveData[])serializer.Deserialize(file);

                    file.Close();
                }
                catch
                {
                    // If File.Open threw here, file still refers to the field stream already
                    // closed above, and closing it again does nothing.
                    file.Close();
                    try { container.Dispose(); } catch { }
                    return false;
                }
            }

            // Close the container. 
            try
            {
                container.Dispose();
            }
            catch
            {
            }


            // These trace lines index the first and last entries of half 0, which an empty half
            // does not have.
            if (data[0].Length == 0 || data2[0].Length == 0) return true;
            Trace.WriteLine("Gold:     " + data[0][0].Gold.ToString());
            Trace.WriteLine("Level:    " + data[0][0].Level.ToString());
            Trace.WriteLine("Score:    " + data[0][0].Score.ToString());
            // Pieces must also be non-empty in the first and last field entries, or these lines
            // throw out of the method.
            Trace.WriteLine("Piece 0:  " + data[0][0].Pieces[0].ToString());

            Trace.WriteLine("End Gold: " + data[0][data[0].Length-1].Gold.ToString());
            Trace.WriteLine("Level:    " + data[0][data[0].Length-1].Level.ToString());
            Trace.WriteLine("Score:    " + data[0][data[0].Length-1].Score.ToString());
            Trace.WriteLine("Piece 0:  " + data[0][data[0].Length-1].Pieces[0].ToString());

            Trace.WriteLine("Visible:  " + data2[0][0].Visible.ToString());
            Trace.WriteLine("TimeStamp:" + data2[0][0].TimeStamp.ToString());
            Trace.WriteLine("Move:    " + data2[0][0].Move.ToString());
            // JobShapeOrientation is read as packed values: job is the value divided by 32, shape
            // is the value divided by 4 modulo 32, and orientation is the value modulo 4. For 77
            // that gives job 2, shape 19 and orientation 1.
            Trace.WriteLine("Job:  " + ((Piece.Jobs)(data2[0][0].JobShapeOrientation / 32)).ToString());
            Trace.WriteLine("Shape:  " + ((Piece.Shapes)((data2[0][0].JobShapeOrientation / 4) % 32)).ToString());
            Trace.WriteLine("Orientation:  " + (data2[0][0].JobShapeOrientation % 4).ToString());

            Trace.WriteLine("Visible:  " + data2[0][data2[0].Length-1].Visible.ToString());
            Trace.WriteLine("TimeStamp:" + data2[0][data2[0].Length-1].TimeStamp.ToString());
            Trace.WriteLine("Move:    " + data2[0][data2[0].Length-1].Move.ToString());
            Trace.WriteLine("Job:  " + ((Piece.Jobs)(data2[0][data2[0].Length-1].JobShapeOrientation / 32)).ToString());
            Trace.WriteLine("Shape:  " + ((Piece.Shapes)((data2[0][data2[0].Length-1].JobShapeOrientation / 4) % 32)).ToString());
            Trace.WriteLine("Orientation:  " + (data2[0][data2[0].Length-1].JobShapeOrientation % 4).ToString());

            return true;
        }

        /// <summary>
        /// Comparison delegates that order replay entries by ascending TimeStamp. Equal stamps
        /// compare as 0, so an unstable sort such as Array.Sort may swap them.
        /// </summary>
        static int SaveReplayFieldDataSort(SaveReplayFieldData a, SaveReplayFieldData b)
        {
            if (a.TimeStamp > b.TimeStamp) return 1;
            if (a.TimeStamp < b.TimeStamp) return -1;
            return 0;
        }
        /// <summary>
        /// Same ascending TimeStamp ordering for piece-move entries.
        /// </summary>
        static int SaveReplayPieceMoveDataSort(SaveReplayPieceMoveData a, SaveReplayPieceMoveData b)
        {
            if (a.TimeStamp > b.TimeStamp) return 1;
            if (a.TimeStamp < b.TimeStamp) return -1;
            return 0;

        }

        // Responses: 1 = Yes; -1 = No; 0 = nothing
        internal int PollConfirmationReady(PlayerIndex? cont, int message)
        {
            // A null controller answers -1 without showing anything. Otherwise the first call
            // starts the box for message 0 to 4 or 6, and later calls return 0 until the box
            // closes.
            if (cont == null) return -1;
            PlayerIndex controller = cont.Value;
            try
            {
                // Show the requested message box if none is showing yet
                if (!Guide.IsVisible && !PollDeviceRequested)
                {
                    // myMenu is set whenever a Guide box or selector starts, as in
                    // PollDeviceReady.
                    game.myMenu = true;
                    switch (message)
                    {
                        case 0:
                            // Messages 0, 1 and 6 name the controller as its index plus one, so
                            // PlayerIndex.One shows Controller 1. Messages 3 and 4 show the player
                            // name from XBCInput instead.
                            result = Guide.BeginShowMessageBox(
                                                                controller,
                                                                "Log in to view stats.",
                                                                "Controller " + ((int)controller + 1).ToString() + "\n\nYou can log in or return to title screen.\n\nDo you want to return to title screen?",
                                                                new List<string>(new string[] { "Yes", "No" }),
                                                                0,
                                                                MessageBoxIcon.Alert,
                                                                null, /* setting up to use Polling */
                                                                null);
                            break;
                        case 1:
                            result = Guide.BeginShowMessageBox(
                                                               controller,
                                                               "Choose a storage location to view stats.",
                                                               "Controller " + ((int)controller + 1).ToString() + "\n\nYou can choose a location or return to title screen.\n\nDo you want to return to title screen?",
                                                               new List<string>(new string[] { "Yes", "No" }),
                                                               0,
                                                               MessageBoxIcon.Alert,
                                                               null, /* setting up to use Polling */
                                                               null);
                            break;
                        case 2:
                            result = Guide.BeginShowMessageBox(
                                                               controller,
                                                               "Log in to save stats.",
                                                               "Controller " + ((int)controller + 1).ToString() + "\n\nYou can log in or play without save.\n\nDo you want to play without saving?",
                                                               new List<string>(new string[] { "Yes", "No" }),
                                                               0,
                                                               MessageBoxIcon.Alert,
                                                               null, /* setting up to use Polling */
                                                               null);
                            break;
                        case 3:
                            result = Guide.BeginShowMessageBox(
                                                               controller,
                                                               "Choose a storage location to save stats.",
                                                               XBCInput.PlayerName(XBCInput.PlayerNumber((int)controller)) + "\n\nYou can choose a location or play without save.\n\nDo you want to play without saving?",
                                                               new List<string>(new string[] { "Yes", "No" }),
                                                               0,
                                                               MessageBoxIcon.Alert,
                                                               null, /* setting up to use Polling */
                                                               null);
                            break;
                        case 4:
                            result = Guide.BeginShowMessageBox(
                                                               controller,
                                                               "Save Unsuccessful.",
                                                               XBCInput.PlayerName(XBCInput.PlayerNumber((int)controller)) + "\n\nThe device choosen to save to was unavailable.\n\nDo you want to choose a new one?",
                                                               new List<string>(new string[] { "Yes", "No" }),
                                                               0,
                                                               MessageBoxIcon.Alert,
                                                               null, /* setting up to use Polling */
                                                               null);
                            break;
                        // Only message 6 has a single Ok button, so its index 0 answer also
                        // returns 1.
                        case 6:
                            result = Guide.BeginShowMessageBox(
                                                               controller,
                                                               "Purchase Unsuccessful.",
                                                               "Controller " + ((int)controller + 1).ToString() + "\n\nYou may only purchase from a profile with purchasing privledges.",
                                                               new List<string>(new string[] { "Ok" }),
                                                               0,
                                                               MessageBoxIcon.Alert,
                                                               null, /* setting up to use Polling */
                                                               null);
                            break;
                        default:
                            result = null;
                            break;
                    }
                    // This flag is shared with PollDeviceReady, so a storage selector cannot start
                    // while this box is pending.
                    PollDeviceRequested = true;
                }
            }
            catch
            {
                return -1;
            }

            // Go to the title screen if exit.
            if (PollDeviceRequested && result != null && result.IsCompleted)
            {
                // Button 0 is Yes, or Ok, and returns 1. A cancelled box gives null, and a failed
                // EndShowMessageBox leaves null; both return -1 like No.
                int? choice = null;
                // ... Retrieve result and show it.
                try
                {
                    choice = Guide.EndShowMessageBox(result);
                }
                catch { }

                // Cleared before returning so the next call can show a new box.
                PollDeviceRequested = false;
                if (choice == 0)
                {
                    return 1;
                }
                else
                {
                    return -1;
                }
            }

            // The box is still pending, or nothing could start because the Guide was visible.
            return 0;
        }

    }

}
