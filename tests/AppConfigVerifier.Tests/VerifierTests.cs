/*
 * Runs the MSBuild Verifier task on small config files and checks what it logs. Verify writes the
 * given lines to a temporary file, Execute builds the task with the library assembly as its only
 * reference plus any default references, and RecordingEngine turns each logged error or warning
 * into a "(line,col,endLine,endCol) message" string for the asserts. An engine reused across runs
 * keeps everything logged so far, so later asserts must count earlier entries.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using AppConfigVerifier.MSBuild;
using Microsoft.Build.Framework;
using Microsoft.Build.Utilities;
using Xunit;

namespace AppConfigVerifier.Tests
{
    public class VerifierTests
    {
        /// <summary>
        /// Records what the task logs as "(line,col,endLine,endCol) message", as MSBuild shows it.
        /// </summary>
        private class RecordingEngine : IBuildEngine
        {
            /// <summary>
            /// These lists only grow, so when a test reuses an engine, later runs append after
            /// earlier entries, which is why one assert reads Errors[1].
            /// </summary>
            public readonly List<string> Errors = new List<string>();
            public readonly List<string> Warnings = new List<string>();

            public void LogErrorEvent(BuildErrorEventArgs e)
            {
                Errors.Add(Format(e.LineNumber, e.ColumnNumber, e.EndLineNumber, e.EndColumnNumber, e.Message));
            }

            public void LogWarningEvent(BuildWarningEventArgs e)
            {
                Warnings.Add(Format(e.LineNumber, e.ColumnNumber, e.EndLineNumber, e.EndColumnNumber, e.Message));
            }

            private static string Format(int line, int column, int endLine, int endColumn, string message)
            {
                return "(" + line + "," + column + "," + endLine + "," + endColumn + ") " + message;
            }

            /// <summary>
            /// Plain messages and custom events are dropped, so only errors and warnings reach the
            /// asserts.
            /// </summary>
            public void LogMessageEvent(BuildMessageEventArgs e) { }
            public void LogCustomEvent(CustomBuildEventArgs e) { }
            public bool BuildProjectFile(string projectFileName, string[] targetNames, IDictionary globalProperties, IDictionary targetOutputs) { return false; }
            public bool ContinueOnError { get { return false; } }
            public int LineNumberOfTaskNode { get { return 0; } }
            public int ColumnNumberOfTaskNode { get { return 0; } }
            public string ProjectFileOfTaskNode { get { return "test.proj"; } }
        }

        /// <summary>
        /// Passed to the task as its only project reference; the tests expect names qualified with
        /// AppConfigVerifier to resolve through it.
        /// </summary>
        private static readonly string LibraryPath = typeof(GlobalContext).Assembly.Location;

        private static bool Execute(string configPath, RecordingEngine engine, params string[] defaultReferences)
        {
            var verifier = new Verifier
            {
                BuildEngine = engine,
                Config = new TaskItem(configPath),
                References = new ITaskItem[] { new TaskItem(LibraryPath) },
                DefaultReferences = defaultReferences.Select(path => (ITaskItem)new TaskItem(path)).ToArray()
            };
            // The tests expect false once any error is logged, and true when only warnings are.
            return verifier.Execute();
        }

        private static bool Verify(string[] lines, RecordingEngine engine, params string[] defaultReferences)
        {
            // GetTempFileName creates the file, and the finally block deletes it even if the task
            // throws.
            var path = Path.GetTempFileName();
            try
            {
                // Joining with Environment.NewLine puts array element i on line i+1 of the
                // reports, and the trailing newline ends the last line too.
                File.WriteAllText(path, string.Join(Environment.NewLine, lines) + Environment.NewLine);
                return Execute(path, engine, defaultReferences);
            }
            finally
            {
                File.Delete(path);
            }
        }

        [Fact]
        public void WarningsAlonePassAndAnErrorFails()
        {
            var engine = new RecordingEngine();
            // The trailing space after the assembly name logs no error. The warning lands at
            // column 18, the '[' after "  <!-- Exclude : ".
            Assert.True(Verify(new[] { "<c>", "  <!-- Exclude : [ -->", "  <a type=\"AppConfigVerifier.Location, AppConfigVerifier \" />", "</c>" }, engine));
            Assert.Empty(engine.Errors);
            Assert.StartsWith("(2,18,2,18) Cannot parse the regex [, the corresponding rule will be ignored", Assert.Single(engine.Warnings));

            Assert.False(Verify(new[] { "<c>", "  <a type=\"Nowhere.Type\" />", "</c>" }, engine));
            // Column 12 is the first character of the type name, after the two-space indent and
            // `<a type="`.
            Assert.Equal("(2,12,2,12) No type Nowhere.Type found in default assemblies", Assert.Single(engine.Errors));
        }

        [Fact]
        public void MissingOrUnreadableConfigFails()
        {
            var engine = new RecordingEngine();
            var missing = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".config");
            Assert.False(Execute(missing, engine));
            // A config that cannot be found is reported at (0,0,0,0), since no position in the
            // file applies.
            Assert.Equal("(0,0,0,0) " + missing + " not found", Assert.Single(engine.Errors));

            var locked = Path.GetTempFileName();
            try
            {
                // FileShare.None keeps the task from opening the file while this stream is open.
                using (new FileStream(locked, FileMode.Open, FileAccess.ReadWrite, FileShare.None))
                {
                    Assert.False(Execute(locked, engine));
                }
                // Errors[0] still holds the missing-file error. Only the prefix is checked here.
                Assert.StartsWith("(0,0,0,0) Read error when accessing " + locked, engine.Errors[1]);
            }
            finally
            {
                File.Delete(locked);
            }
        }

        [Fact]
        public void TypesWithoutAssemblyAreSearchedInDefaultAssembliesAndCoreLibrary()
        {
            var engine = new RecordingEngine();
            // The random directory name keeps this path from existing, so it reaches the
            // missing-default-assembly branch.
            var missing = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString(), "Gone.dll");
            Assert.False(Verify(new[] { "<a type=\"System.String\" />", "<a type=\"AppConfigVerifier.Location\" />", "<a type=\"System.Strin\" />" }, engine, missing, LibraryPath));
            Assert.Equal("(3,10,3,10) No type System.Strin found in default assemblies", Assert.Single(engine.Errors));
            Assert.Equal("(1,10,1,10) Default assembly not found : " + missing, engine.Warnings[0]);
        }

        [Fact]
        public void AssemblyQualifiedTypesAreFoundOnlyInsideTheirReferencedAssembly()
        {
            var engine = new RecordingEngine();
            var missing = Path.Combine(Path.GetTempPath(), "Gone.dll");
            Assert.False(Verify(new[]
            {
                "<a type=\"AppConfigVerifier.Location, AppConfigVerifier\" />",
                "<a type=\"AppConfigVerifier.Nope, AppConfigVerifier\" />",
                "<a type=\"N.T,  Missing\" />",
                "<a type=\"AppConfigVerifier.Location, AppConfigVerifier, Version=1.0.0.0, Culture=neutral, PublicKeyToken=null\" />",
                "<a type=\"AppConfigVerifier.Location, AppConfigVerifier, Version=9.0.0.0\" />",
                "<a type=\"N.T, Gone\" />"
            }, engine, missing));
            Assert.Equal(new[]
            {
                "(2,10,2,10) AppConfigVerifier.Nope was not found inside AppConfigVerifier",
                "(3,16,3,22) Assembly : Missing not referenced in the project",
                "(5,38,5,71) Assembly : AppConfigVerifier, Version=9.0.0.0 not referenced in the project",
                "(6,15,6,18) Gone is referenced by the project but not found at " + missing
            }, engine.Errors);
        }

        [Fact]
        public void IncludeAndExcludeCommentsAffectOnlyLaterTypes()
        {
            var engine = new RecordingEngine();
            Verify(new[]
            {
                "<c>",
                "<a type=\"Skip.Above\" />",
                "<!-- EXCLUDE : ^Skip -->",
                "<a type=\"Skip.One\" />",
                "<!-- exclude -->",
                "<a type=\"Next.Line\" />",
                "<a type=\"Two.Lines\" />",
                "<!-- Include : Skip.Two -->",
                "<a type=\"Skip.Two\" />",
                "<a type=\"Skip.Three\" />",
                "</c>"
            }, engine);
            // Word 3 of each error is the type name, e.g. "(2,10,2,10) No type Skip.Above ...".
            // Skip.One falls under ^Skip. A bare exclude skips only Next.Line. Include lets
            // Skip.Two through, while Skip.Three stays excluded. Keywords match in any case.
            Assert.Equal(new[] { "Skip.Above", "Two.Lines", "Skip.Two" },
                engine.Errors.Select(error => error.Split(' ')[3]));
        }

        [Fact]
        public void AssemblyCommentsApplyAnywhereAndTheLaterOneWins()
        {
            var engine = new RecordingEngine();
            Assert.False(Verify(new[]
            {
                "<c>",
                "<a type=\"N.T, Gone\" />",
                "<!-- ExcludeAssembly : Gone -->",
                "<!-- ExcludeAssembly : Missing -->",
                "<!-- includeassembly : Missing -->",
                "<a type=\"N.T, Missing\" />",
                "</c>"
            }, engine));
            Assert.Equal("(6,15,6,21) Assembly : Missing not referenced in the project", Assert.Single(engine.Errors));
        }

        /// <summary>
        /// Each span ends at (4,5), just past "&lt;/c&gt;" where the final newline sits. The empty
        /// name in the third case starts at column 26, after ": ", which is why two spaces follow
        /// the location. System.String itself logs nothing.
        /// </summary>
        [Theory]
        [InlineData("<!-- ExcludeAssembly -->", "(2,3,4,5) ExcludeAssembly should have an assembly specified")]
        [InlineData("<!-- IncludeAssembly -->", "(2,3,4,5) IncludeAssembly should have an assembly specified")]
        [InlineData("<!-- ExcludeAssembly : -->", "(2,26,4,5)  is not an assemblyName")]
        public void AssemblyCommentsWithoutAssemblyFailUpToTheEndOfTheFile(string comment, string error)
        {
            var engine = new RecordingEngine();
            Assert.False(Verify(new[] { "<c>", "  " + comment, "  <a type=\"System.String\" />", "</c>" }, engine));
            Assert.Equal(error, Assert.Single(engine.Errors));
        }

        [Fact]
        public void LocationsAreZeroBasedLinesAndColumns()
        {
            // The index of 'd' depends on the length of Environment.NewLine, so it is computed,
            // not fixed.
            var text = "ab" + Environment.NewLine + "cd" + Environment.NewLine;
            var d = text.IndexOf('d');
            // Location counts lines and columns from 0, while the messages asserted above count
            // from 1.
            Assert.Equal(new Location(0, 0), Location.GetLocation(0, text));
            Assert.Equal(new Location(1, 1), Location.GetLocation(d, text));
            // GetIndex inverts GetLocation, turning (1,1) back into the offset of 'd'.
            Assert.Equal(d, Location.GetIndex(new Location(1, 1), text));
            // The newline that ends line 1 lies just after its last character.
            Assert.Equal(new Location(1, 2), Location.GetLocation(text.IndexOf(Environment.NewLine, d), text));
        }
    }
}
