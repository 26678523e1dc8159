/*
 * Tests how SourceFolderUtil finds Cyritia checkouts on disk and picks one through its console
 * prompt. The constructor gives each test a fresh temporary home holding source\repos and points
 * HOME at it; Checkout plants the folder layout a checkout is recognised by, and Select feeds
 * typed text to the prompt while capturing what it prints.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Xunit;

namespace Cyritia.Tools.Utility.Tests
{
    public class SourceFolderUtilTests
    {
        private readonly string _repos;

        /// <summary>
        /// xUnit runs this constructor before each test, so each one gets its own GUID-named home
        /// and starts with no checkouts.
        /// </summary>
        public SourceFolderUtilTests()
        {
            // GetSourceFolders lists c:\\ first: on this machine a folder of that name in the current folder.
            Directory.CreateDirectory(@"c:\\");
            string home = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());
            _repos = Path.Combine(home, "source\\repos");
            Directory.CreateDirectory(_repos);
            Environment.SetEnvironmentVariable("HOME", home);
        }

        /// <summary>
        /// Creates &lt;repos&gt;/&lt;path&gt;/solutions/cyritia.main.client and returns
        /// &lt;repos&gt;/&lt;path&gt;, the folder the tests expect back.
        /// </summary>
        private string Checkout(string path)
        {
            Directory.CreateDirectory(Path.Combine(_repos, path, "solutions", "cyritia.main.client"));
            return Path.Combine(_repos, path);
        }

        private static (string chosen, string shown) Select(string typed)
        {
            var output = new StringWriter();
            Console.SetOut(output);
            Console.SetIn(new StringReader(typed));
            string chosen = new SourceFolderUtil().SelectSourceFolderConsole();
            return (chosen, output.ToString());
        }

        [Fact]
        public void GetSourceFolders_FindsCheckoutsUpToFourLevelsDown_SkippingGitBinAndObj()
        {
            string checkout = Checkout("cyritia");
            Checkout("a/b");
            Checkout(".git");
            Checkout("bin");
            Checkout("obj");
            // Without a solutions folder between, this one is not expected among the results.
            Directory.CreateDirectory(Path.Combine(_repos, "other", "cyritia.main.client"));

            Assert.Equal(new List<string> { checkout }, new SourceFolderUtil().GetSourceFolders());
        }

        [Fact]
        public void SelectSourceFolderConsole_GivesNullOrTheOnlyCheckout_WithoutAsking()
        {
            Assert.Null(Select("").chosen);
            string checkout = Checkout("cyritia");
            Assert.Equal((checkout, ""), Select(""));
        }

        [Fact]
        public void SelectSourceFolderConsole_ListsSeveral_AndTakesTheNumberTyped()
        {
            Checkout("cyritia");
            Checkout("cyritia2");
            List<string> folders = new SourceFolderUtil().GetSourceFolders();

            // A bare Enter picks the first listed folder, and a number past the list's end gives
            // null.
            var (chosen, shown) = Select("\n");
            Assert.Equal(folders[0], chosen);
            Assert.Contains("1. " + folders[0], shown);
            Assert.Contains("2. " + folders[1], shown);
            Assert.Equal(folders[1], Select("2\n").chosen);
            Assert.Null(Select("3\n").chosen);
        }
    }
}
