/*
 * Drives the game from the start screen to the main menu and back. Reaching the menu makes player
 * one the controlling player with a stored profile and loaded scores. Escape then runs frames
 * until the start screen is focused and active again.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using Sybetra.Interface;
using Xunit;

namespace Itza.Tests
{
    [Collection("Itza")]
    public class StartTests
    {
        readonly GameFixture game;

        public StartTests(GameFixture game)
        {
            this.game = game;
        }

        [Fact]
        public void EnterOpensTheMainMenuWithTheGamerAndBackReturnsToTheStartScreen()
        {
            game.ToMainMenu();
            Assert.Equal(PlayerIndex.One, game.Manager.Profiles.ControllingPlayer);
            Assert.NotNull(game.Manager.GetProfile(PlayerIndex.One));
            Assert.NotNull(Itza.Instance.mScores);

            game.Press(Keys.Escape);
            game.RunUntil(() => game.Focused is StartScreen && game.Focused.ScreenState == ScreenState.Active);
        }
    }
}
