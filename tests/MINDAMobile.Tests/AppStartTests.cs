/*
 * Each test runs the device host as a separate dotnet process and pipes it a script of UI commands
 * (type, tap, pick, check, dialog, back, wait, enter) on standard input. It reads everything the
 * host printed back as one transcript. RunDevice finds the built host beside the solution file and
 * points it at a new local API server for each run. The tests search the transcript for screen
 * headers ("=== Activity"), dialog headers ("--- dialog") and view lines. Many first cut the
 * transcript at the last echoed "> command" marker, so that a check only covers the screens
 * printed after that step.
 */
using System.Diagnostics;
using Xunit;

namespace MINDAMobile.Tests
{
    /// <summary>
    /// The app from its start, as the device host plays the phone (stubs/Android/Device runs MindaMobileApplication and
    /// the launcher activity), against the MINDA API replacement.
    /// </summary>
    public class AppStartTests
    {
        /// <summary>Signs in as the seeded user, declines notifications and syncs the herd, as the runs past sign-in start.</summary>
        private static readonly string[] SignInAndSync =
        {
            "type signin_username sam.walker",
            "type signin_password Kowhai2026",
            "tap signin_button",
            "tap dialog_cancel_button",
            "tap SyncButton",
            "wait 30",
        };

        /// <summary>
        /// The wrong password must raise the "Sign in failed" dialog, and "dialog negative"
        /// dismisses it before the password is typed again. The herd list is printed with the row
        /// label [1], which is the same index that "pick signin_herds 1" uses.
        /// </summary>
        [Fact]
        public void SignIn_WrongPasswordShowsTheErrorThenTheSeededUserChoosesAHerdAndReachesHome()
        {
            var screen = RunDevice(
                "type signin_username aroha.ngata",
                "type signin_password wrong-password",
                "tap signin_button",
                "dialog negative",
                "type signin_password Totara2026",
                "tap signin_button",
                "pick signin_herds 1");

            Assert.Contains("--- dialog \"Sign in failed\"", screen);
            Assert.Contains("[1] \"Totara Downs Heifers - Ngata Whanau Trust\"", screen);
            // Reaching Home alone is not enough: the grid header must show the herd that was
            // picked.
            Assert.Contains("=== HomeActivity \"Home\"", screen);
            Assert.Contains("herd_grid_header: TextView \"Totara Downs Heifers - Ngata Whanau Trust\"", screen);
        }

        [Fact]
        public void Home_SyncDownloadsTheHerd_SideMenuOpensSections_SettingsSignsOut()
        {
            // The collection expression puts the shared sign-in and sync steps first. The script
            // then looks up tag 21 and backs out, opens side menu sections 6 and 1, views the sync
            // detail, and signs out from settings.
            var screen = RunDevice(
                [.. SignInAndSync,
                "type lookup_input_animal_tag 21",
                "tap lookup_button",
                "back",
                "tap menu_button",
                "pick side_menu_sections 6",
                "tap menu_button",
                "pick side_menu_sections 1",
                "tap menu_button",
                "tap side_menu_sync_detail",
                "back",
                "tap menu_button",
                "tap side_menu_settings",
                "tap SignOut",
                "dialog positive"]);

            Assert.Contains("=== ViewAnimalActivity", screen);
            Assert.Contains("txtAnimalId: TextView \"Cow 21\"", screen);
            Assert.Contains("RecordCalvingButton: Button", screen);
            // The row count must start with 1-9, so an empty list (0 rows) fails the match.
            Assert.Matches("ExpectingAnimalsList: RecyclerView [1-9][0-9]* rows", screen);
            Assert.Contains("HoldingPenSummaryList: RecyclerView", screen);
            Assert.Contains("CellName=\"Animals page 1\" | CellStatus=\"Done\"", screen);
            // Cutting the transcript at the last "> dialog positive" means the sign-in screen must
            // show after the sign-out was confirmed; the sign-in screen printed at launch does not
            // count.
            Assert.Contains("=== SignInActivity \"MINDA\"", screen.Substring(screen.LastIndexOf("> dialog positive", StringComparison.Ordinal)));
        }

        [Fact]
        public void HoldingPen_AnEditedHealthRecordKeepsItsMilkWithholdingInHours_AndAHeatOfACalfIsEditedByHerBirthId()
        {
            // The script records a health treatment for tag 3 with a 48 hour milk withholding, and
            // a heat for a calf found by birth ID. It syncs twice, edits the first holding pen
            // entry, then opens the animal of the second entry.
            var screen = RunDevice(
                [.. SignInAndSync,
                "tap menu_button",
                "pick side_menu_sections 8",
                "tap healthRecordButton",
                "type Tag 3",
                "tap addAnotherCowButton",
                "tap action_next",
                "pick diagnosisList 2",
                "pick treatmentList 8",
                "type editText_DoseAmount 10",
                "check rb_doseGiven_yes",
                "type editText_MilkWithholdingPeriod 48",
                "tap action_next",
                "tap action_next",
                "tap action_done",
                "tap menu_button",
                "pick side_menu_sections 15",
                "tap onscreenheatbutton",
                "check ScopeBirthId",
                "type BirthId_Prefix KWHF",
                "type BirthId_Year 26",
                "type BirthId_SequenceNum 31",
                "tap btnAddAnotherCow",
                "tap action_next",
                "tap action_done",
                "tap menu_button",
                "pick side_menu_sections 1",
                "tap SyncButton",
                "wait 30",
                "tap SyncButton",
                "wait 30",
                "pick HoldingPenSummaryList 1",
                "pick holdingPenEventList_HoldingPenList 1",
                "tap action_next",
                "pick healthSummaryListView 10",
                "type given_by_text Sam",
                "tap action_next",
                "tap action_done",
                "tap dialog_ok_button",
                "pick HoldingPenSummaryList 2",
                "pick holdingPenEventList_HoldingPenList 1",
                "tap action_next",
                "tap AnimalTextView"]);

            // The last "> tap action_done" is the one that finishes the holding pen edit.
            var edited = screen.Substring(screen.LastIndexOf("> tap action_done", StringComparison.Ordinal));
            // The search stops at the OK dialog tap, so only the summary shown before confirming
            // is checked, and the value must still read in hours.
            Assert.Contains("tv_detail_label=\"Milk withholding period\" | tv_detail_value=\"48 hours\"", edited.Substring(0, edited.IndexOf("> tap dialog_ok_button", StringComparison.Ordinal)));
            // After the animal of the second holding pen entry is opened, its screen must show the
            // birth ID scope chosen and sequence number 31.
            var animal = screen.Substring(screen.LastIndexOf("> tap AnimalTextView", StringComparison.Ordinal));
            Assert.Contains("ScopeBirthId: RadioButton \"\" [checked]", animal);
            Assert.Contains("BirthId_SequenceNum: EditText \"31\"", animal);
        }

        [Fact]
        public void Calving_ShowsTheCowsShortGestationAlert_AndTheKeyboardKeepsAMisformedTempTagOnItsScreen()
        {
            var screen = RunDevice(
                [.. SignInAndSync,
                "tap menu_button",
                "pick side_menu_sections 6",
                "tap RecordCalvingButton",
                "tap date_picker_next",
                "type Tag 47",
                "tap action_next",
                "pick CalvingSexList 3",
                "type TemporaryIdText TAG-12!",
                "enter TemporaryIdText"]);

            // This window runs from the last action_next (after tag 47 is typed) up to the sex
            // pick, so it covers only the screen shown after the cow was chosen.
            var calfSex = screen.Substring(screen.LastIndexOf("> tap action_next", StringComparison.Ordinal));
            calfSex = calfSex.Substring(0, calfSex.IndexOf("> pick CalvingSexList", StringComparison.Ordinal));
            Assert.Contains("alert_sgl_text: TextView \"This calf is expected from short gestation length semen\"", calfSex);
            // The alert is visible only if its view line lacks the hidden marker.
            Assert.DoesNotContain("alert_sgl: View [hidden]", calfSex);
            // The screen printed after Enter is pressed on the ill-formed temporary tag must still
            // be the temporary tag screen.
            Assert.Contains("=== EnterTemporaryTagActivity", screen.Substring(screen.LastIndexOf("> enter TemporaryIdText", StringComparison.Ordinal)));
        }

        /// <summary>Runs the device host with the commands on its standard input and gives back what it printed.</summary>
        private static string RunDevice(params string[] commands)
        {
            // The server is disposed when RunDevice returns, which is after the host process has
            // exited.
            using var api = new MindaApiServer();
            // The trailing separator is trimmed so that Name and Parent refer to the output folder
            // itself rather than to an empty last segment.
            var testOutput = new DirectoryInfo(AppContext.BaseDirectory.TrimEnd(Path.DirectorySeparatorChar));
            var root = testOutput;
            // This walks up from the test output folder to the folder that holds the solution
            // file. If no ancestor has it, root becomes null and the next check throws.
            while (!File.Exists(Path.Combine(root.FullName, "MINDAMobile.sln")))
            {
                root = root.Parent;
            }

            // For a test output folder bin/<config>/<framework>, the host is looked up under the
            // same two folder names inside the device stub's bin folder.
            var device = Path.Combine(root.FullName, "stubs", "Android", "Device", "bin", testOutput.Parent.Name, testOutput.Name, "Device.dll");
            // Both streams can only be redirected when shell execute is off.
            var start = new ProcessStartInfo("dotnet") { RedirectStandardInput = true, RedirectStandardOutput = true, UseShellExecute = false };
            start.ArgumentList.Add(device);
            start.ArgumentList.Add("--api");
            start.ArgumentList.Add(api.Url);
            using var process = Process.Start(start);
            // Reading starts before any command is written, so the host cannot stall on a full
            // output pipe while the test is still writing its input.
            var output = process.StandardOutput.ReadToEndAsync();
            foreach (var command in commands)
            {
                process.StandardInput.WriteLine(command);
            }

            // Closing standard input gives the host end of input after the last command.
            process.StandardInput.Close();
            // The host is given up to three minutes; past that, the test fails with this message.
            Assert.True(process.WaitForExit(TimeSpan.FromMinutes(3)), "the device host did not finish");
            // On a non-zero exit code, the whole transcript becomes the failure message.
            // output.Result waits until the host's output stream closes.
            Assert.True(process.ExitCode == 0, output.Result);
            return output.Result;
        }
    }
}
