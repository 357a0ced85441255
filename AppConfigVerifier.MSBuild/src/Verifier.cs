/*
 * Checks an application config file as an MSBuild task. Execute reads the file, builds a
 * GlobalContext with a config scanner and a rule-set creator made from the two reference lists,
 * runs it, and sends each reported error or warning to the build log with the config file name and
 * position. The property setters must run before Execute. Execute fails when the file is missing
 * or unreadable, or when any error was reported.
 */
using System.Linq;
using System.IO;

using Microsoft.Build.Utilities;
using Microsoft.Build.Framework;
using System.Security;

namespace AppConfigVerifier.MSBuild
{
    public class Verifier : Task
    {
        /// <summary>
        /// Stays empty when the build passes no References, so Execute can still run without them.
        /// </summary>
        private string[] _References = new string[0];
        public ITaskItem[] References
        {
            // Keeps only each item's ItemSpec path and drops any item metadata.
            set { this._References = value.Select(item => item.ItemSpec).ToArray(); }
        }

        private string[] _DefaultReferences = new string[0];
        public ITaskItem[] DefaultReferences
        {
            set { this._DefaultReferences = value.Select(item => item.ItemSpec).ToArray(); }
        }

        private string _ConfigFile;
        [Required]
        public ITaskItem Config
        {
            set { this._ConfigFile = value.ItemSpec; }
        }

        /// <summary>
        /// Set by the error handler and by LogError; Execute returns its negation.
        /// </summary>
        private bool _HasError = false;

        public override bool Execute()
        {
            // If Config was never set, _ConfigFile is null, File.Exists returns false, and the
            // task logs " not found".
            if (!File.Exists(this._ConfigFile))
            {
                this.LogError(_ConfigFile + " not found");
                return false;
            }

            string config = null;

            try
            {
                config = File.ReadAllText(_ConfigFile);
            }
            catch (SecurityException e)
            {
                // Read failures log directly and return false at once, without setting _HasError.
                this.Log.LogError("Security error when accessing " + this._ConfigFile + " : " + e.Message);
                return false;
            }
            catch (IOException e)
            {
                this.Log.LogError("Read error when accessing " + this._ConfigFile + " : " + e.Message);
                return false;
            }

            var context = new GlobalContext(config);

            var refList = this._DefaultReferences.ToList();
            // The assembly that holds System.String is always added, so it is among the default
            // references even when DefaultReferences is empty.
            refList.Add(typeof(string).Assembly.Location);

            var ruleSetCreator = new InclusionExclusionRuleSetCreator(this._References, refList.ToArray());

            var scanner = new ConfigScanner();

            context.AddScanner(scanner);
            context.AddRuleSetCreator(ruleSetCreator);

            context.ErrorReceived += (sender, cont, startLocation, endLocation, message) =>
            {
                this._HasError = true;
                this.Log.LogError(null, null, null, this._ConfigFile, startLocation.Line + 1, startLocation.Column + 1, endLocation.Line + 1, endLocation.Column + 1, message);
            };

            context.WarningReceived += (sender, cont, startLocation, endLocation, message) =>
            {
                // Warnings leave _HasError unchanged, so they never make Execute return false.
                this.Log.LogWarning(null, null, null, this._ConfigFile, startLocation.Line + 1, startLocation.Column + 1, endLocation.Line + 1, endLocation.Column + 1, message);
            };


            context.Run();

            // True only when no error was reported during Run.
            return !this._HasError;
        }

        private void LogError(string message)
        {
            this._HasError = true;
            this.Log.LogError(message);
        }
    }
}
