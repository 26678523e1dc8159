/*
 * Finds local checkouts of the solution by scanning candidate roots on the C: drive and the user's
 * source\repos folder, then lets a console user pick one of them. GetSourceFolders passes each
 * root to the recursive FindSourceFolder, which appends matches to one shared list.
 * SelectSourceFolderConsole builds on that list and only prompts when the choice is not clear.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;

namespace Cyritia.Tools.Utility
{
    public class SourceFolderUtil
    {
        public List<string> GetSourceFolders()
        {
            List<string> folders = new List<string>();

            // Only top-level C: directories whose path starts with the workdir or git prefix are
            // searched; the two checks are independent, so a directory matching both would be
            // searched twice.
            foreach (string rootFolder in Directory.GetDirectories(@"c:\\"))
            {
                if (rootFolder.StartsWith(@"c:\\workdir", StringComparison.CurrentCultureIgnoreCase))
                {
                    FindSourceFolder(rootFolder, folders, null);
                }
                if (rootFolder.StartsWith(@"c:\\git", StringComparison.CurrentCultureIgnoreCase))
                {
                    FindSourceFolder(rootFolder, folders, null);
                }
            }

            FindSourceFolder(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), "source\\repos"), folders, null);

            return folders;
        }

        /// <summary>
        /// The root call runs at depth 1, so the search covers the root plus three levels below it;
        /// any exception, such as a denied directory, silently ends that branch only.
        /// </summary>
        private void FindSourceFolder(string path, List<string> folders, string parent = null, int depth = 1)
        {
            try
            {
                if (depth > 4)
                {
                    return;
                }

                string currFolder = Path.GetFileName(path).ToLower();

                if (currFolder == ".git" || currFolder == "obj" || currFolder == "bin")
                {
                    return;
                }

                // currFolder is lowercased before it is passed down as parent, so the comparison
                // ignores case. For example, X\Repo\Solutions\Cyritia.Main.Client adds X\Repo, two
                // levels up.
                if (currFolder == "cyritia.main.client" && parent == "solutions")
                {
                    folders.Add(Path.GetDirectoryName(Path.GetDirectoryName(path)));
                }

                foreach (string subPath in Directory.GetDirectories(path))
                {
                    FindSourceFolder(subPath, folders, currFolder, depth + 1);
                }
            }
            catch
            {
            }
        }

        public string SelectSourceFolderConsole(bool forceChoice = false)
        {
            List<string> sourceFolders = GetSourceFolders();

            if (sourceFolders.Count == 0)
            {
                return null;
            }

            // forceChoice skips both shortcuts below and always shows the prompt.
            if (sourceFolders.Count == 1 && forceChoice == false)
            {
                return sourceFolders[0];
            }

            // If exactly one candidate path contains a \main\ segment, that one is preferred
            // without asking.
            List<string> foldersInMain = sourceFolders.Where(a => a.ToLower().Contains(@"\main\")).ToList();

            if (!forceChoice && foldersInMain.Count == 1)
            {
                return foldersInMain[0];
            }

            Console.WriteLine("Select folder by typing the number in the beginning of the row and pressing enter:");

            int count = 1;
            foreach (string folder in sourceFolders)
            {
                Console.WriteLine(count++ + ". " + folder);
            }
            Console.Write(">>> (1) ");
            var ret = Console.ReadLine();
            var nr = Util.IntegerOrZero(ret);
            // Pressing Enter alone picks the first row, matching the "(1)" default shown in the
            // prompt.
            if (ret == "")
            {
                return sourceFolders[0];
            }
            // Input is 1-based: with three folders, "2" returns sourceFolders[1], while "5", "0"
            // or non-numeric text (which IntegerOrZero turns into 0) fall through to null.
            if (nr > 0 && nr - 1 < sourceFolders.Count)
            {
                return sourceFolders[nr - 1];
            }
            return null;
        }
    }
}
