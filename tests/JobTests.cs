/*
 * Checks the plugin end to end by feeding command lines through Program.Run and asserting on the
 * captured console text. The static constructor deletes the config file and starts the host once
 * for the process, and each test instance resets the six settings before its test runs. Tests
 * protect creators with "cprot add", build pieces under creator IDs, switch the local player, and
 * then try the hammer, direct removal, network requests, damage or collapse.
 */
using System;
using System.IO;
using CreatorProtect.Example;
using Xunit;

// The patches and the settings are global to the process.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace CreatorProtect.Tests
{
    // Each test plays lines through the example host, as a user would. Pieces stay in the scene
    // between tests, so each test has names and IDs of its own.
    public class JobTests
    {
        static JobTests()
        {
            // Starting without a file makes every Bind begin from its default, not from a previous
            // run's saved values.
            File.Delete("CreatorProtect.cfg");
            Program.Start();
        }

        public JobTests()
        {
            // xUnit builds a new instance for each test, so this resets the static, file-backed
            // settings before every test.
            Plugin.ProtectedCreatorIds.Value = "";
            Plugin.ProtectAllCreators.Value = false;
            Plugin.ProtectUnownedPieces.Value = false;
            Plugin.BypassPlayerIds.Value = "";
            Plugin.BlockAllDamage.Value = false;
            Plugin.ServerEnforcement.Value = true;
        }

        private static string Play(params string[] lines)
        {
            StringWriter output = new StringWriter();
            // A fresh writer per call means each assertion reads only the output of the lines it
            // played.
            Console.SetOut(output);
            foreach (string line in lines) Program.Run(line);
            return output.ToString();
        }

        [Fact]
        public void HammerRefusesStrangersAndLetsTheOwnerDeconstruct()
        {
            // Creator 101 is protected and local player 202 is not that creator, so the hammer is
            // refused; as player 101 the creator deconstructs and drops resources.
            Play("cprot add 101", "build 101 hut 50 0 0", "player 202");
            Assert.Contains("[Center] This piece is protected", Play("hammer hut"));
            Assert.Contains("hut drops its resources", Play("player 101", "hammer hut"));
        }

        [Fact]
        public void RemoveIsBlockedForStrangers()
        {
            Play("cprot add 111", "build 111 fence 51 0 0", "player 222");
            Program.Pieces["fence"].Remove();
            Assert.True(Program.Pieces["fence"].GetComponent<ZNetView>().IsValid());
        }

        [Fact]
        public void NetworkedRemovalIsVetoedOnlyWithServerEnforcement()
        {
            // Pieces built here belong to local peer 1, so RPC_Remove acts on them; player 303
            // joins on peer 3 and stranger 404 on peer 4, and each request names the asking peer.
            Play("cprot add 303", "join 3 303", "join 4 404", "build 303 gate 52 0 0", "build 303 door 53 0 0");
            Assert.Contains("gate: standing", Play("request gate 4"));
            Assert.Contains("gate: destroyed", Play("request gate 3"));

            Plugin.ServerEnforcement.Value = false;
            Assert.Contains("door: destroyed", Play("request door 4"));
        }

        [Fact]
        public void DamageIsRefusedFromStrangersOrFromAllWithBlockAllDamage()
        {
            Play("cprot add 505", "join 5 505", "join 6 606", "build 505 tower 54 0 0");
            // The stranger's 10 damage is refused, leaving 100; the monster's hit and then the
            // creator's count, giving 90 and then 80.
            Assert.Contains("tower: standing, health 100", Play("hit tower 10 606"));
            Assert.Contains("tower: standing, health 90", Play("hit tower 10 monster"));
            Assert.Contains("tower: standing, health 80", Play("hit tower 10 505"));

            Plugin.BlockAllDamage.Value = true;
            // With BlockAllDamage both hits are refused, and health stays at 80.
            Assert.Contains("tower: standing, health 80", Play("hit tower 10 505", "hit tower 10 monster"));
        }

        [Fact]
        public void ProtectedPiecesDoNotCollapse()
        {
            // Only arch's creator 707 is protected, so only beam collapses.
            Play("cprot add 707", "build 707 arch 55 0 0", "build 708 beam 56 0 0");
            Assert.Contains("arch: standing", Play("unsupport arch"));
            Assert.Contains("beam drops its resources", Play("unsupport beam"));
        }

        [Fact]
        public void DropsAreSuppressedWhileAStrangerPlaysHere()
        {
            Play("cprot add 909", "build 909 roof 57 0 0", "build 909 wall 58 0 0", "player 910");
            // Roof takes 200 damage against 100 health and is destroyed with no drops while
            // stranger 910 plays; as creator 909, the wall drops its resources.
            Assert.DoesNotContain("drops", Play("hit roof 200 monster"));
            Assert.Contains("wall drops its resources", Play("player 909", "hit wall 200 monster"));
        }

        [Fact]
        public void ConsoleShowsIdsAndPieces()
        {
            Player.m_localPlayer = null;
            Assert.Contains("No character loaded", Play("cprot id"));
            // Terminal lowercases the command word, so CPROT still runs.
            Assert.Contains("Your character ID is 808", Play("player 808", "CPROT ID"));

            // The camera at the origin looks along +z, so sign at 0 0 3 is the piece in view; post
            // and rail give creator 810 two pieces.
            Play("build 809 sign 0 0 3", "build 810 post 60 0 0", "build 810 rail 61 0 0", "cprot add 810");
            string output = Play("cprot look", "cprot scan", "cprot list");
            Assert.Contains("Run: cprot add 809", output);
            Assert.Contains("2 pieces  <- creator 810  [protected]", output);
            Assert.Contains("Protected creators: 810", output);
        }

        [Fact]
        public void ConsoleEditsTheProtectedList()
        {
            Assert.Contains("Now protecting creator 811", Play("cprot add 811"));
            // Adding goes through the ConfigEntry setter, which writes the file at once.
            Assert.Contains("ProtectedCreatorIds = 811", File.ReadAllText("CreatorProtect.cfg"));
            Assert.Contains("already protected", Play("cprot add 811"));
            Assert.Contains("No longer protecting creator 811", Play("cprot remove 811"));
            Assert.Contains("not in the protected list", Play("cprot remove 811"));
            Assert.Contains("x is not a number.", Play("cprot add x"));
            Assert.Contains("Usage: cprot remove <character id>", Play("cprot remove"));
            Assert.Contains("cprot scan    - count", Play("cprot"));
        }

        [Fact]
        public void UnownedAllCreatorsAndBypassRules()
        {
            Play("build 0 shed 62 0 0", "build 903 barn 63 0 0", "player 901");
            // Shed has creator 0; by default such pieces are open to the hammer, so it drops, and
            // it is rebuilt for the next step.
            Assert.Contains("shed drops", Play("hammer shed", "build 0 shed 62 0 0"));

            Plugin.ProtectUnownedPieces.Value = true;
            Plugin.ProtectAllCreators.Value = true;
            Assert.Contains("shed: standing", Play("hammer shed"));
            Assert.Contains("barn: standing", Play("hammer barn"));

            Plugin.BypassPlayerIds.Value = "5, 901";
            // Player 901, the local player, is in the bypass list, so the hammer works on barn
            // again.
            Assert.Contains("barn: destroyed", Play("hammer barn"));
        }
    }
}
