// Replacement for the top-score lists: one list per difficulty, one entry per gamertag (the better
// score kept), sorted by score and capped, read by pages, saved and loaded as binary. The sync
// manager is a plain stand-in with no network.
using System;
using System.Collections.Generic;
using System.IO;
using Microsoft.Xna.Framework.GamerServices;

namespace SpynDoctor
{
    /// <summary>
    /// One player's score in a list.
    /// </summary>
    public class TopScoreEntry
    {
        public TopScoreEntry(string gamertag, int score, int streak, string level)
        {
            Gamertag = gamertag;
            Score = score;
            Streak = streak;
            Level = level;
        }

        internal TopScoreEntry(BinaryReader reader)
            : this(reader.ReadString(), reader.ReadInt32(), reader.ReadInt32(), reader.ReadString())
        {
        }

        public string Gamertag { get; private set; }
        public int Score { get; private set; }
        public int Streak { get; private set; }
        public string Level { get; private set; }

        /// <summary>
        /// The entry's place in its full list (1 is the best) when a page was last filled with it.
        /// </summary>
        public int RankAtLastPageFill { get; internal set; }

        internal void Write(BinaryWriter writer)
        {
            writer.Write(Gamertag);
            writer.Write(Score);
            writer.Write(Streak);
            writer.Write(Level);
        }
    }

    /// <summary>
    /// A set of top-score lists, each sorted by score with the best first.
    /// </summary>
    public class TopScoreListContainer
    {
        private readonly List<TopScoreEntry>[] lists;
        private readonly int listMaxSize;

        public TopScoreListContainer(int listCount, int listMaxSize)
        {
            this.listMaxSize = listMaxSize;
            lists = new List<TopScoreEntry>[listCount];
            for (int i = 0; i < listCount; i++)
                lists[i] = new List<TopScoreEntry>();
        }

        /// <summary>
        /// Reads the lists that save wrote.
        /// </summary>
        public TopScoreListContainer(BinaryReader reader)
            : this(reader.ReadInt32(), reader.ReadInt32())
        {
            foreach (List<TopScoreEntry> list in lists)
            {
                int count = reader.ReadInt32();
                for (int i = 0; i < count; i++)
                    list.Add(new TopScoreEntry(reader));
            }
        }

        public void save(BinaryWriter writer)
        {
            writer.Write(lists.Length);
            writer.Write(listMaxSize);
            foreach (List<TopScoreEntry> list in lists)
            {
                writer.Write(list.Count);
                foreach (TopScoreEntry entry in list)
                    entry.Write(writer);
            }
        }

        /// <summary>
        /// Adds a score to a list. A gamertag holds one entry: a score no better than the one
        /// it has is dropped. Entries with equal scores keep the order they came in.
        /// </summary>
        public void addEntry(int listIndex, TopScoreEntry entry, OnlineDataSyncManager syncManager)
        {
            List<TopScoreEntry> list = lists[listIndex];
            int old = list.FindIndex(e => e.Gamertag == entry.Gamertag);
            if (old >= 0)
            {
                if (list[old].Score >= entry.Score)
                    return;
                list.RemoveAt(old);
            }
            int index = list.FindIndex(e => e.Score < entry.Score);
            list.Insert(index < 0 ? list.Count : index, entry);
            if (list.Count > listMaxSize)
                list.RemoveRange(listMaxSize, list.Count - listMaxSize);
        }

        public int getFullListSize(int listIndex)
        {
            return lists[listIndex].Count;
        }

        /// <summary>
        /// Fills the page with the entries of that page number; slots past the end are null.
        /// </summary>
        public void fillPageFromFullList(int listIndex, int pageNumber, TopScoreEntry[] page)
        {
            fillPage(listIndex, lists[listIndex], pageNumber, page);
        }

        /// <summary>
        /// The number of the gamer's own entries (there is no friends list).
        /// </summary>
        public int getFilteredListSize(int listIndex, SignedInGamer gamer)
        {
            return filter(listIndex, gamer).Count;
        }

        /// <summary>
        /// Fills the page from the gamer's own entries, ranked in the full list.
        /// </summary>
        public void fillPageFromFilteredList(int listIndex, int pageNumber, TopScoreEntry[] page, SignedInGamer gamer)
        {
            fillPage(listIndex, filter(listIndex, gamer), pageNumber, page);
        }

        /// <summary>
        /// Fills the page that holds the gamertag's entry (the first page if it has none) and
        /// returns that page's number.
        /// </summary>
        public int fillPageThatContainsGamertagFromFullList(int listIndex, TopScoreEntry[] page, string gamertag)
        {
            List<TopScoreEntry> list = lists[listIndex];
            int index = list.FindIndex(e => e.Gamertag == gamertag);
            int pageNumber = index < 0 ? 0 : index / page.Length;
            fillPage(listIndex, list, pageNumber, page);
            return pageNumber;
        }

        private List<TopScoreEntry> filter(int listIndex, SignedInGamer gamer)
        {
            return lists[listIndex].FindAll(e => e.Gamertag == gamer.Gamertag);
        }

        /// <summary>
        /// Fills the page from the entries (the list itself or some of it), ranking each in the list.
        /// </summary>
        private void fillPage(int listIndex, List<TopScoreEntry> entries, int pageNumber, TopScoreEntry[] page)
        {
            for (int i = 0; i < page.Length; i++)
            {
                int index = pageNumber * page.Length + i;
                page[i] = index < entries.Count ? entries[index] : null;
                if (page[i] != null)
                    page[i].RankAtLastPageFill = lists[listIndex].IndexOf(page[i]) + 1;
            }
        }
    }

    /// <summary>
    /// Plain stand-in for the online score sharing: never enabled, and stopping finishes at once.
    /// </summary>
    public class OnlineDataSyncManager
    {
        public bool Enabled { get { return false; } }

        public bool isStopping()
        {
            return false;
        }

        /// <summary>
        /// Runs afterStop at once.
        /// </summary>
        public void stop(Action afterStop, bool gameExiting)
        {
            afterStop();
        }
    }
}
