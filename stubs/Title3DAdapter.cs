// Stand-in for the 3D title engine (Title3DAdapter), which is outside code and not rebuilt here.
// It keeps the workspace's lights and selection, saves them to a plain text file, and draws
// nothing: Render and Pick write one line to Console.Out. Its plain camera looks at the z = 0 plane,
// 100 pixels to a unit, origin at the surface's top-left, y down.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;

namespace Title3DAdapter
{
    public enum LightSourceType
    {
        Light_Direction
    }

    // three doubles: a colour, a position or a direction
    public class Title3DDouble3
    {
        public double X { get; private set; }
        public double Y { get; private set; }
        public double Z { get; private set; }

        public void SetDouble3(double x, double y, double z)
        {
            X = x;
            Y = y;
            Z = z;
        }
    }

    public class Title3DLight
    {
        private Title3DDouble3 _color = new Title3DDouble3();
        private Title3DDouble3 _position = new Title3DDouble3();
        private Title3DDouble3 _direction = new Title3DDouble3();

        public LightSourceType SourceType { get; private set; }
        public bool State { get; private set; } = true;

        public void SetSourceType(LightSourceType sourceType)
        {
            SourceType = sourceType;
        }
        public void SetState(bool state)
        {
            State = state;
        }
        public Title3DDouble3 GetColor()
        {
            return _color;
        }
        public Title3DDouble3 GetPosition()
        {
            return _position;
        }
        public Title3DDouble3 GetDirection()
        {
            return _direction;
        }

        // one line: type, state, then colour, position and direction
        internal string Write()
        {
            List<string> parts = new List<string> { SourceType.ToString(), State.ToString() };
            foreach (Title3DDouble3 v in new[] { _color, _position, _direction })
            {
                parts.Add(v.X.ToString("R", CultureInfo.InvariantCulture));
                parts.Add(v.Y.ToString("R", CultureInfo.InvariantCulture));
                parts.Add(v.Z.ToString("R", CultureInfo.InvariantCulture));
            }
            return String.Join(" ", parts);
        }
        internal void Read(string line)
        {
            string[] parts = line.Split(' ');
            SourceType = (LightSourceType)Enum.Parse(typeof(LightSourceType), parts[0]);
            State = Boolean.Parse(parts[1]);
            Title3DDouble3[] vectors = { _color, _position, _direction };
            for (int i = 0; i < vectors.Length; ++i)
            {
                vectors[i].SetDouble3(Double.Parse(parts[2 + 3 * i], CultureInfo.InvariantCulture),
                    Double.Parse(parts[3 + 3 * i], CultureInfo.InvariantCulture),
                    Double.Parse(parts[4 + 3 * i], CultureInfo.InvariantCulture));
            }
        }
    }

    public class Title3DWorkspace
    {
        private Title3DLight[] _lights = { new Title3DLight(), new Title3DLight(), new Title3DLight(), new Title3DLight() };
        private Title3DLight _ambientLight = new Title3DLight();

        public int SelectIndex { get; private set; } = -1;

        public Title3DLight GetLight(int index)
        {
            return _lights[index];
        }
        public Title3DLight GetAmbientLight()
        {
            return _ambientLight;
        }
        public void SetSelectIndex(int index)
        {
            SelectIndex = index;
        }

        // the selection, then a line for each light and the ambient light
        public void SaveToMemoryFile(string path)
        {
            List<string> lines = new List<string> { SelectIndex.ToString(CultureInfo.InvariantCulture) };
            foreach (Title3DLight light in _lights)
            {
                lines.Add(light.Write());
            }
            lines.Add(_ambientLight.Write());
            File.WriteAllLines(path, lines);
        }
        // the flag is not used by this stand-in
        public void LoadFromMemoryFile(string path, bool flag)
        {
            string[] lines = File.ReadAllLines(path);
            SelectIndex = Int32.Parse(lines[0], CultureInfo.InvariantCulture);
            for (int i = 0; i < _lights.Length; ++i)
            {
                _lights[i].Read(lines[1 + i]);
            }
            _ambientLight.Read(lines[1 + _lights.Length]);
        }
    }

    public class Title3DRender
    {
        private const double PixelsPerUnit = 100;

        public void Init()
        {
        }
        public bool UpdateSurface(IntPtr surface, bool isNewSurface)
        {
            return surface != IntPtr.Zero;
        }
        public void ClearRenderView(int r, int g, int b, int a)
        {
        }
        public void Render(Title3DWorkspace workspace, double time)
        {
            List<int> on = new List<int>();
            for (int i = 0; i < 4; ++i)
            {
                if (workspace.GetLight(i).State)
                {
                    on.Add(i);
                }
            }
            Console.WriteLine("Title3DRender: render at " + time.ToString(CultureInfo.InvariantCulture) + ", lights on: " + String.Join(" ", on));
        }
        public void Flush()
        {
        }

        // the first light that is on within radius pixels of (x, y), else -1
        public int Pick(Title3DWorkspace workspace, double time, int x, int y, int radius)
        {
            Console.WriteLine("Title3DRender: pick at " + time.ToString(CultureInfo.InvariantCulture));
            for (int i = 0; i < 4; ++i)
            {
                Title3DLight light = workspace.GetLight(i);
                double dx = light.GetPosition().X * PixelsPerUnit - x;
                double dy = light.GetPosition().Y * PixelsPerUnit - y;
                if (light.State && dx * dx + dy * dy <= radius * radius)
                {
                    return i;
                }
            }
            return -1;
        }
        public void UnprojectToPlane(Title3DWorkspace workspace, int x, int y, ref double xPosition, ref double yPosition, ref double zPosition)
        {
            xPosition = x / PixelsPerUnit;
            yPosition = y / PixelsPerUnit;
            zPosition = 0;
        }
    }
}
