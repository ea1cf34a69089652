/*
 * Holds a fixed table of 40 entries and answers title, description and completion lookups by slot
 * index. Slots 0 to 7 are feats with a target count, and slots 20 to 30 are stats. The constructor
 * fills the table through FeatDefinitions, so every slot is set before any getter runs. Callers
 * pass a recorded count to GetFeatCompleted, which compares it with that slot's target.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;

namespace DorteNia.Utilities
{
    //determine front different types of things.
    //like non-linear goals
    //use ints so simple to write and read back
    class FeatManager
    {
        const int NUM_FEATS = 8;
        const int NUM_STATS = 11;
        Game1 game;
        //questbook feats
        Feat[] Feats;
        //player's recorded stats....have ints easier to read and write
        //sure...someone might hack it, but who cares
        int[][] playerFeats;
        public FeatManager(Game1 g)
        {
            game = g;
            // Forty slots: 0 to 19 for feats and 20 to 39 for stats; an index outside 0 to 39
            // makes each of the three getters throw IndexOutOfRangeException.
            Feats = new Feat[40];
            playerFeats = new int[2][];
            playerFeats[0] = new int[40];
            playerFeats[1] = new int[40];
            FeatDefinitions();// get out feats setup
        }

        //write out feat descriptions here
        public void FeatDefinitions()
        {
            Feats[0] = new Feat("Hunter", "Force opponent to drop 50 Death pieces.",50);
            Feats[1] = new Feat("Gatherer", "Get a score of 5000.", 1);
            Feats[2] = new Feat("Can't Win for Losing", "Beat an opponent who doubles your score. \n(Past Level 8)", 1);
            Feats[3] = new Feat("Combo Deal", "Chain 3 consecutive clears off one piece.", 1);
            Feats[4] = new Feat("Double Team", "Clear 2 elements simultaneously.", 1);
            Feats[5] = new Feat("Big Spender", "Buy a piece at Greed multiplier x16", 1);
            Feats[6] = new Feat("Overtime", "Win a game longer than 10 minutes.", 1);
            Feats[7] = new Feat("Kilo", "Clear 1000 areas.", 1000);
            // Unused feat slots get empty text and a target of 1, so GetFeatCompleted reports them
            // done for any count of 1 or more.
            for (int i = NUM_FEATS; i < 20; i++)
            {
                Feats[i] = new Feat("", "",1);
            }


            //player stats
            Feats[20] = new Feat("Pieces placed", "", -1);
            // Stat slots 20 through 30 (eleven, matching NUM_STATS) carry a target of -1, so
            // GetFeatCompleted returns 1 for them for any count of -1 or more.
            Feats[21] = new Feat("Fire bought", "", -1);
            Feats[22] = new Feat("Water bought", "", -1);
            Feats[23] = new Feat("Acid bought", "", -1);
            Feats[24] = new Feat("Quake bought", "", -1);
            Feats[25] = new Feat("Bomb bought", "", -1);
            Feats[26] = new Feat("Death bought", "", -1);
            Feats[27] = new Feat("Areas cleared", "", -1);
            Feats[28] = new Feat("Orbs cleared", "", -1);
            Feats[29] = new Feat("Wins", "", -1);
            Feats[30] = new Feat("Loses", "", -1);
            for (int i = 31; i < 40; i++)
            {
                Feats[i] = new Feat("", "", -1);
            }
        }
        //never changes
        public int TotalFeats
        {
            get
            {
                // Constant 8, the count of defined feats in slots 0 to 7, not the 20 slots
                // reserved for feats.
                return NUM_FEATS;
            }
        }
        //stats change as game is played.
        public int TotalStats
        {
            get
            {
                // Constant 11, matching the stat slots 20 through 30.
                return NUM_STATS;
            }
        }
        public string GetFeatDescription(int feat)
        {
            return Feats[feat].Description;
        }
        public string GetFeatTitle(int feat)
        {
            return Feats[feat].Name;
        }
        public int GetFeatCompleted(int feat,int count)
        {
            // Completion means the count has reached the target: for Hunter, with a target of 50,
            // a count of 49 gives 0 and a count of 50 or more gives 1.
            if (Feats[feat].EndCount > count)
                return 0;
            else
                return 1;
        }
        [Serializable]
        struct Feat
        {
            internal string Name;
            internal string Description;
            internal int EndCount;

            internal Feat(string name, string description, int max)
            {
                Name = name;
                Description = description;
                EndCount = max;
            }
        }
    }
}
