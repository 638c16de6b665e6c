/*
 * Drives one Document through its public jobs in order (length and aspect ratio, render and pick,
 * unprojection, an undo/redo round trip, save and load, the background decoder calls and shutdown)
 * and prints what each returns. The four handlers are attached first, so every notification raised
 * by the later steps is printed as it arrives.
 */
using System;
using System.IO;
using Title3DAdapter;

namespace Example
{
    // Uses one Document as the editor would, once through each job that runs here.
    class Program
    {
        static void Main()
        {
            Document.Document doc = new Document.Document();
            doc.PropertyChanged += (sender, e) => Console.WriteLine("PropertyChanged: " + e.PropertyName);
            doc.UndoRedoChangedEvent += () => Console.WriteLine("UndoRedoChangedEvent: undo " + doc.UndoList.Count + ", redo " + doc.RedoList.Count);
            doc.DocumentChangedEvent += () => Console.WriteLine("DocumentChangedEvent");
            doc.Title3DTitleChangedEvent += (sender, e) => Console.WriteLine("Title3DTitleChangedEvent: " + e.Action);

            // The tests expect lengths above 3600 to be clamped, so the next line should print
            // 3600.
            doc.DocumentLength = 5000;
            Console.WriteLine("DocumentLength: " + doc.DocumentLength);
            doc.AspectRatio = Api.AspectRatioEnum.Ratio_4x3;

            // The stub engine accepts any non-zero surface handle, so IntPtr(1) renders and
            // IntPtr.Zero fails. With a length of 3600, time 900 reaches the engine as 900 / 3600
            // = 0.25, matching the tests' 2.5 / 10.
            Console.WriteLine("DoRender: " + doc.DoRender(new IntPtr(1), true, 900));
            Console.WriteLine("DoRender without a surface: " + doc.DoRender(IntPtr.Zero, true, 900));

            // light 0 lies at (6, 4), 600 x 400 pixels
            Console.WriteLine("DoPick on light 0: " + doc.DoPick(900, 600, 400) + ", selected " + doc.WorkSpace.SelectIndex);
            // (10, 10) is far from light 0 at (600, 400), so this misses. The tests expect a miss
            // to return a negative value and to leave the selection at 0.
            Console.WriteLine("DoPick on nothing: " + doc.DoPick(900, 10, 10) + ", selected " + doc.WorkSpace.SelectIndex);

            double x = 0, y = 0, z = 0;
            // The stub divides each pixel by 100, so (250, 150) becomes (2.5, 1.5, 0).
            doc.UnprojectToPlane(250, 150, ref x, ref y, ref z);
            Console.WriteLine("UnprojectToPlane: " + x + ", " + y + ", " + z);

            Title3DDouble3 color = doc.WorkSpace.GetLight(0).GetColor();
            // The snapshot is taken before the colour is changed, so undo brings back the colour
            // from before the edit and redo brings back red.
            doc.PrepareDoAction();
            color.SetDouble3(1, 0, 0);
            Console.WriteLine("UndoOne: " + doc.UndoOne() + ", light 0 red " + color.X);
            Console.WriteLine("RedoOne: " + doc.RedoOne() + ", light 0 red " + color.X);

            // GetTempFileName creates an empty file, which Save overwrites and Load reads back
            // before it is deleted.
            string title = Path.GetTempFileName();
            doc.Save(title);
            doc.Load(title);
            File.Delete(title);

            // This is a real file, and the tests expect ShutDown to delete it, so the last line
            // should print False.
            doc.BackgroundSource = Path.GetTempFileName();
            doc.BackgroundOffset = 1.5;
            // The tests show that this passes the size, source and offset to the decoder and then
            // seeks to the given time.
            doc.SetRenderBgParam(640, 360, 900);
            doc.SeekBgRender(1000);
            doc.PlayBgRender(1000, 1200);

            doc.ShutDown();
            Console.WriteLine("background file left: " + File.Exists(doc.BackgroundSource));
        }
    }
}
