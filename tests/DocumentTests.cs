/*
 * Checks Document against the stub engine and decoder: the lights and settings it starts with, its
 * temporary folder and decoder lifecycle, render and pick timing, unprojection, save and load, the
 * clamped length, property notifications and undo/redo snapshots. xUnit builds a fresh instance
 * for each test and calls Dispose after it, so each test gets its own Document that is then shut
 * down. Capture swaps Console.Out to collect the lines the stubs print. The folder list taken
 * before the Document is built lets a test find the one folder its document made.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using Title3DAdapter;
using Xunit;

namespace Document.Tests
{
    // One class, so that the tests that read Console.Out never run at once.
    public class DocumentTests : IDisposable
    {
        /// <summary>
        /// Field initializers run in textual order, so this snapshot is taken before _doc creates
        /// its folder and therefore leaves that folder out.
        /// </summary>
        private readonly string[] _foldersBefore = TempFolders();
        private readonly Document _doc = new Document();
        private readonly List<string> _changed = new List<string>();

        public DocumentTests()
        {
            // Names are recorded in order, so tests can check both which properties changed and
            // how many times each did.
            _doc.PropertyChanged += (sender, e) => _changed.Add(e.PropertyName);
        }

        public void Dispose()
        {
            // ShutDown removes this test's folder and background file, so they do not pile up in
            // the temp directory across tests.
            _doc.ShutDown();
        }

        private static string[] TempFolders()
        {
            return Directory.GetDirectories(Path.GetTempPath(), "__3DTitle__TempDocument__*");
        }

        private static string Capture(Action action)
        {
            // Console.Out is restored in finally, so an action that throws does not leave later
            // tests writing into this StringWriter.
            TextWriter console = Console.Out;
            StringWriter writer = new StringWriter();
            Console.SetOut(writer);
            try
            {
                action();
            }
            finally
            {
                Console.SetOut(console);
            }
            return writer.ToString();
        }

        private Title3DDouble3 Color0
        {
            // The getter re-reads light 0 on each use, so after Load or undo it shows whatever
            // that light holds at that point.
            get { return _doc.WorkSpace.GetLight(0).GetColor(); }
        }

        [Fact]
        public void OpenSetsUpLightsLengthFolderAndDecoder()
        {
            Title3DWorkspace workspace = _doc.WorkSpace;
            // Lights 0 to 2 are expected on; light 3 is checked separately because it is expected
            // off.
            for (int i = 0; i < 3; ++i)
            {
                Assert.Equal(LightSourceType.Light_Direction, workspace.GetLight(i).SourceType);
                Assert.True(workspace.GetLight(i).State);
            }
            Assert.Equal(0.5529412, Color0.X);
            Assert.Equal(-6.0, workspace.GetLight(1).GetPosition().X);
            Assert.Equal(1.23356, workspace.GetLight(2).GetDirection().Y);
            Assert.False(workspace.GetLight(3).State);
            // The last argument compares only to 6 decimal places, unlike the exact comparisons
            // above.
            Assert.Equal(0.1, workspace.GetAmbientLight().GetColor().Z, 6);
            Assert.Equal(10, _doc.DocumentLength);
            Assert.Equal(Api.AspectRatioEnum.Ratio_16x9, _doc.AspectRatio);
            Assert.Single(TempFolders().Except(_foldersBefore));

            // A second Document is built inside Capture so that its constructor's output is
            // caught, since _doc was built before any capture. It is shut down at once so that its
            // folder goes too.
            Assert.Contains("BackgroundRender: init", Capture(() => new Document().ShutDown()));
        }

        [Fact]
        public void ShutDownDeletesFolderAndBackgroundFile()
        {
            string[] before = TempFolders();
            Document doc = new Document();
            doc.BackgroundSource = Path.GetTempFileName();
            // PrepareDoAction writes a snapshot into the folder, as the last test shows, so the
            // folder removal is checked on a folder that is not empty.
            doc.PrepareDoAction();

            Assert.Contains("BackgroundRender: shut down", Capture(doc.ShutDown));
            Assert.Equal(before, TempFolders());
            Assert.False(File.Exists(doc.BackgroundSource));
        }

        [Fact]
        public void RenderDrawsAtTheFractionOfTheLength()
        {
            // The default length is 10, so time 2.5 reaches the engine as 0.25. The stub lists
            // only lights whose State is true, which gives 0 1 2.
            string output = Capture(() => Assert.True(_doc.DoRender(new IntPtr(1), true, 2.5)));

            Assert.Contains("render at 0.25, lights on: 0 1 2", output);
        }

        [Fact]
        public void RenderOnASurfaceThatCannotBeUpdatedDrawsNothing()
        {
            string output = Capture(() => Assert.False(_doc.DoRender(IntPtr.Zero, true, 2.5)));

            // An empty capture means that nothing after the failed surface update printed a line.
            Assert.Equal("", output);
        }

        [Fact]
        public void BackgroundParamsGoToTheDecoderThenItSeeks()
        {
            _doc.BackgroundSource = "clip.avi";
            _doc.BackgroundOffset = 1.5;

            string output = Capture(() =>
            {
                _doc.SetRenderBgParam(640, 360, 2);
                _doc.SeekBgRender(3);
                _doc.PlayBgRender(1, 4);
            });

            // SetRenderBgParam prints two lines: the parameters, then a seek to its own time of 2.
            // Seek and Play times go through unscaled, not as a fraction of the length as in
            // render.
            Assert.Equal(new[] { "BackgroundRender: param 640x360 clip.avi offset 1.5", "BackgroundRender: seek 2",
                "BackgroundRender: seek 3", "BackgroundRender: play 1 to 4" },
                output.Split(new[] { Environment.NewLine }, StringSplitOptions.RemoveEmptyEntries));
        }

        [Fact]
        public void BackgroundParamsWithoutSourceDoNothing()
        {
            // With no BackgroundSource set, nothing reaches the decoder, not even the seek.
            Assert.Equal("", Capture(() => _doc.SetRenderBgParam(640, 360, 2)));
        }

        [Fact]
        public void PickSelectsTheLightUnderThePointAndAMissKeepsIt()
        {
            // light 0 lies at (6, 4), 600 x 400 pixels; the engine picks at the fraction of the length
            Assert.Contains("pick at 0.25", Capture(() => Assert.Equal(0, _doc.DoPick(2.5, 607.9, 400))));
            // A hit stores the picked index as the workspace selection.
            Assert.Equal(0, _doc.WorkSpace.SelectIndex);

            // 611 is 11 pixels right of light 0, and the test expects a miss that returns a
            // negative value and keeps SelectIndex at 0 instead of clearing it.
            Assert.True(_doc.DoPick(0, 611, 400) < 0);
            Assert.Equal(0, _doc.WorkSpace.SelectIndex);
        }

        [Fact]
        public void UnprojectGivesThePointOnThePlane()
        {
            double x = -1, y = -1, z = -1;
            // 250.9 is expected to give 2.5, not 2.51, so the pixel is expected to be cut to 250
            // before the stub divides by 100.
            _doc.UnprojectToPlane(250.9, 150, ref x, ref y, ref z);

            // All three starting values of -1 are overwritten, and z is 0 because the stub's plane
            // is z = 0.
            Assert.Equal(new[] { 2.5, 1.5, 0 }, new[] { x, y, z });
        }

        [Fact]
        public void LoadRestoresWhatSaveWroteAndRaisesTitleChanged()
        {
            string path = Path.GetTempFileName();
            Api.Title3DTitleChangedEventArgs args = null;
            _doc.Title3DTitleChangedEvent += (sender, e) => args = e;
            // The colour is saved and then overwritten in memory, so only a real Load can bring
            // back 0.1, 0.2, 0.3. The stub writes doubles in "R" form, so exact equality holds.
            Color0.SetDouble3(0.1, 0.2, 0.3);
            _doc.Save(path);
            Color0.SetDouble3(1, 1, 1);

            _doc.Load(path);
            File.Delete(path);

            Assert.Equal(new[] { 0.1, 0.2, 0.3 }, new[] { Color0.X, Color0.Y, Color0.Z });
            Assert.Equal(Api.Title3DTitleChangedAction.Title3DLoad, args.Action);
            // The event hands on the document itself, not a copy.
            Assert.Same(_doc, args.Document);
        }

        [Fact]
        public void LoadOfAMissingFileThrows()
        {
            // The stub reads with File.ReadAllLines, and the test expects its
            // FileNotFoundException to reach the caller.
            Assert.Throws<FileNotFoundException>(() => _doc.Load(Path.Combine(Path.GetTempPath(), "no-such-title")));
        }

        [Fact]
        public void DocumentLengthIsClampedAndRaisesPropertyChanged()
        {
            // 5000 is cut to the upper bound of 3600 and -1 to 0, yet each set still raises one
            // notification, for two in total.
            _doc.DocumentLength = 5000;
            Assert.Equal(3600, _doc.DocumentLength);
            _doc.DocumentLength = -1;
            Assert.Equal(0, _doc.DocumentLength);

            Assert.Equal(new[] { "DocumentLength", "DocumentLength" }, _changed);
        }

        [Fact]
        public void AspectRatioRaisesPropertyChanged()
        {
            _doc.AspectRatio = Api.AspectRatioEnum.Ratio_4x3;

            Assert.Equal(Api.AspectRatioEnum.Ratio_4x3, _doc.AspectRatio);
            // Exactly one name is recorded, so no other property reports a change.
            Assert.Equal(new[] { "AspectRatio" }, _changed);
        }

        [Fact]
        public void UndoAndRedoSwapSnapshots()
        {
            int undoRedoChanged = 0, documentChanged = 0;
            _doc.UndoRedoChangedEvent += () => ++undoRedoChanged;
            _doc.DocumentChangedEvent += () => ++documentChanged;

            // The first snapshot is numbered 0. Undo saves the current state as snapshot 1 on the
            // redo list, and redo moves snapshot 0 back onto the undo list. That gives 3 undo/redo
            // notifications (prepare, undo, redo) and 2 document changes (undo, redo).
            _doc.PrepareDoAction();
            Color0.SetDouble3(1, 0, 0);
            Assert.Equal(new uint[] { 0 }, _doc.UndoList);

            Assert.True(_doc.UndoOne());
            Assert.Equal(0.5529412, Color0.X);
            Assert.Empty(_doc.UndoList);
            Assert.Equal(new uint[] { 1 }, _doc.RedoList);

            Assert.True(_doc.RedoOne());
            Assert.Equal(1, Color0.X);
            Assert.Equal(new uint[] { 0 }, _doc.UndoList);
            Assert.Empty(_doc.RedoList);
            Assert.Equal(3, undoRedoChanged);
            Assert.Equal(2, documentChanged);
        }

        [Fact]
        public void UndoAndRedoFailWithNothingToDoOrAMissingSnapshot()
        {
            // Both lists are empty, so both calls return false.
            Assert.False(_doc.UndoOne());
            Assert.False(_doc.RedoOne());

            _doc.PrepareDoAction();
            // This deletes the snapshot files from this document's folder. Undo then returns false
            // and leaves both lists as they were.
            foreach (string file in Directory.GetFiles(TempFolders().Except(_foldersBefore).Single()))
            {
                File.Delete(file);
            }
            Assert.False(_doc.UndoOne());
            Assert.Equal(new uint[] { 0 }, _doc.UndoList);
            Assert.Empty(_doc.RedoList);
        }
    }
}
