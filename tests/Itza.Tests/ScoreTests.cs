/*
 * Checks the top-score lists held by TopScoreListContainer and their saving through SavedGame. The
 * first two tests build their own small containers to check how addEntry keeps one best entry per
 * gamertag and sorts and caps each list, and how full and filtered pages are filled and ranked.
 * The third swaps Itza.Instance.mScores for a fresh container and runs SavedGame's save and load
 * on the fixture's storage. Its finally puts the kept lists back and saves them again, so the file
 * matches what the running game holds.
 */
using System.IO;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Storage;
using SpynDoctor;
using Xunit;

namespace Itza.Tests
{
    /// <summary>
    /// The rules of the top-score lists that the scoreboards and the saved scores rest on.
    /// </summary>
    [Collection("Itza")]
    public class ScoreTests
    {
        readonly GameFixture game;

        public ScoreTests(GameFixture game)
        {
            this.game = game;
        }

        /// <summary>
        /// Fills a fresh array of the scoreboard's page size from the full list; slots past the
        /// list's end stay null, as the second test relies on.
        /// </summary>
        static TopScoreEntry[] Page(TopScoreListContainer scores, int list, int number)
        {
            TopScoreEntry[] page = new TopScoreEntry[ScoreboardsScreen.MAX_PAGE_SIZE];
            scores.fillPageFromFullList(list, number, page);
            return page;
        }

        [Fact]
        public void AGamertagKeepsItsBetterScoreInItsDifficultysListSortedAndCapped()
        {
            // Three lists of at most three entries each; after the first three adds B leads with
            // 80 and A keeps its 50, since A's later 30 is worse.
            TopScoreListContainer scores = new TopScoreListContainer(3, 3);
            scores.addEntry(1, new TopScoreEntry("A", 50, 1, "1"), null);
            scores.addEntry(1, new TopScoreEntry("B", 80, 1, "1"), null);
            scores.addEntry(1, new TopScoreEntry("A", 30, 1, "1"), null);
            Assert.Equal(50, Page(scores, 1, 0)[1].Score);

            // A's 90 replaces its 50 and moves to the top, C ties B at 80 and lands after it, and
            // D's 10 would be fourth so the cap drops it; lists 0 and 2 stay empty.
            scores.addEntry(1, new TopScoreEntry("A", 90, 2, "2"), null);
            scores.addEntry(1, new TopScoreEntry("C", 80, 1, "1"), null);
            scores.addEntry(1, new TopScoreEntry("D", 10, 1, "1"), null);
            Assert.Equal(new[] { "A", "B", "C" }, Page(scores, 1, 0).Take(3).Select(e => e.Gamertag));
            Assert.Equal(new[] { 1, 2, 3 }, Page(scores, 1, 0).Take(3).Select(e => e.RankAtLastPageFill));
            Assert.Equal(new[] { 0, 3, 0 }, new[] { 0, 1, 2 }.Select(scores.getFullListSize));
        }

        [Fact]
        public void PagesRankTheEntriesMyRankFindsTheGamertagsPageAndTheFilterKeepsTheGamersOwn()
        {
            SignedInGamer gamer = Gamer.SignedInGamers[PlayerIndex.One];
            // The 24 rivals score 1000 down to 770 in steps of ten, so the gamer's 865 sits just
            // below Rival 13's 870: fourteen entries lead and the gamer ranks 15th of 25.
            TopScoreListContainer scores = new TopScoreListContainer(3, 100);
            for (int i = 0; i < 24; i++)
                scores.addEntry(2, new TopScoreEntry("Rival " + i, 1000 - i * 10, 1, "1"), null);
            scores.addEntry(2, new TopScoreEntry(gamer.Gamertag, 865, 1, "1"), null);

            // The asserts expect page 2 to begin at rank 21, that is ten entries a page counted
            // from zero, with the last five entries first and the rest of the array null.
            TopScoreEntry[] page = Page(scores, 2, 2);
            Assert.Equal(new[] { 21, 22, 23, 24, 25 }, page.Take(5).Select(e => e.RankAtLastPageFill));
            Assert.All(page.Skip(5), e => Assert.Null(e));

            // Rank 15 falls on page 1 (ranks 11 to 20), which the call returns; for a gamertag not
            // in the list it returns 0 and fills the first page.
            Assert.Equal(1, scores.fillPageThatContainsGamertagFromFullList(2, page, gamer.Gamertag));
            Assert.Equal(15, page.Single(e => e.Gamertag == gamer.Gamertag).RankAtLastPageFill);
            Assert.Equal(0, scores.fillPageThatContainsGamertagFromFullList(2, page, "Nobody"));
            Assert.Equal("Rival 0", page[0].Gamertag);

            // With no other entries tied to this gamer, the filtered view of list 2 holds only the
            // gamer's own entry, and the empty list 0 filters to nothing.
            Assert.Equal(1, scores.getFilteredListSize(2, gamer));
            Assert.Equal(0, scores.getFilteredListSize(0, gamer));
            // The filtered page keeps the rank from the full list, 15, and not the entry's place
            // in the filtered list.
            scores.fillPageFromFilteredList(2, 0, page, gamer);
            Assert.Equal(15, page[0].RankAtLastPageFill);
            Assert.All(page.Skip(1), e => Assert.Null(e));
        }

        [Fact]
        public void SavedScoresLoadBackWhileTheTrialSavesNoneAndABrokenFileGivesEmptyLists()
        {
            // Reaches the main menu first so the game has loaded its scores; those lists are kept
            // and put back in the finally.
            game.ToMainMenu();
            Itza itza = Itza.Instance;
            TopScoreListContainer kept = itza.mScores;
            // Trial simulation is off here so that SaveScore writes the file.
            Guide.SimulateTrialMode = false;
            try
            {
                itza.mScores = new TopScoreListContainer(itza.MaxScoreLists, itza.MaxScoresPerList);
                itza.mScores.addEntry(1, new TopScoreEntry("Saved", 500, 7, "12"), null);
                SavedGame.SaveScore(game.Manager);
                // Clearing the lists shows that LoadScore builds a new container from the file and
                // sets it on mScores.
                itza.mScores = null;
                SavedGame.LoadScore(game.Manager);
                TopScoreEntry entry = Page(itza.mScores, 1, 0)[0];
                Assert.Equal(new object[] { "Saved", 500, 7, "12" },
                    new object[] { entry.Gamertag, entry.Score, entry.Streak, entry.Level });
                Assert.Equal(0, itza.mScores.getFullListSize(2));

                // In trial mode SaveScore leaves the file alone, so the empty container is not
                // written and loading brings back the one entry saved above.
                Guide.SimulateTrialMode = true;
                itza.mScores = new TopScoreListContainer(itza.MaxScoreLists, itza.MaxScoresPerList);
                SavedGame.SaveScore(game.Manager);
                SavedGame.LoadScore(game.Manager);
                Assert.Equal(1, itza.mScores.getFullListSize(1));

                // Overwrites the scores file with three bytes that do not form saved lists;
                // loading it then gives empty lists instead of failing.
                using (StorageContainer container = game.Manager.Device.OpenContainer(itza.GameName))
                using (Stream stream = container.OpenFile(itza.FileScores, FileMode.Create))
                    stream.Write(new byte[] { 1, 2, 3 }, 0, 3);
                SavedGame.LoadScore(game.Manager);
                Assert.Equal(new[] { 0, 0, 0 }, new[] { 0, 1, 2 }.Select(itza.mScores.getFullListSize));
            }
            finally
            {
                // Saves the kept lists with trial off so the file holds them again, then switches
                // trial simulation back on.
                Guide.SimulateTrialMode = false;
                itza.mScores = kept;
                SavedGame.SaveScore(game.Manager);
                Guide.SimulateTrialMode = true;
            }
        }
    }
}
