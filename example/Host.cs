/*
 * A short host for Radar: a plain window stands for the host program's, and each line read from
 * standard input drives Radar.Console on that window's thread. See README.md for the commands.
 */
using System;
using System.Runtime.InteropServices;
using System.Threading;
using System.Windows.Forms;
using Timer = System.Windows.Forms.Timer;

static unsafe class Host
{
    [DllImport("native")]
    static extern void* @new(uint size);
    [DllImport("native")]
    static extern void delete(void* p);

    static Form window;

    static HWND__* Handle => (HWND__*)window.Handle;

    [STAThread]
    static void Main()
    {
        window = new Form { Text = "Host", ClientSize = new System.Drawing.Size(640, 480) };
        // Mono raises Move and Resize before it sends the new bounds to the X server, which the
        // stand-in asks: the call waits for a timer's tick, after the message loop has sent them.
        Timer moved = new Timer { Interval = 1 };
        moved.Tick += (s, e) =>
        {
            moved.Stop();
            Radar.Console.WindowPosChanged(Handle);
        };
        window.Move += (s, e) => moved.Start();
        window.Resize += (s, e) => moved.Start();
        window.Shown += (s, e) => new Thread(ReadCommands) { IsBackground = true }.Start();
        System.Console.WriteLine("Initialize: " + Radar.Console.Initialize());
        Application.Run(window);
    }

    static void ReadCommands()
    {
        string line;
        while ((line = System.Console.ReadLine()) != null && line.Trim() != "quit")
            window.Invoke((Action)(() => Run(line.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries))));
        window.Invoke((Action)(() =>
        {
            Radar.Console.Display(false, Handle);
            System.Console.WriteLine("Terminate: " + Radar.Console.Terminate());
            window.Close();
        }));
    }

    static void Run(string[] words)
    {
        try
        {
            switch (words.Length == 0 ? "" : words[0])
            {
                case "show":
                case "hide":
                    Radar.Console.Display(words[0] == "show", Handle);
                    break;
                case "update":
                    Update(int.Parse(words[1]), int.Parse(words[2]), float.Parse(words[3]), words);
                    break;
                case "move":
                    window.SetBounds(int.Parse(words[1]), int.Parse(words[2]), int.Parse(words[3]), int.Parse(words[4]));
                    break;
                default:
                    throw new FormatException("unknown command");
            }
        }
        catch (Exception e) when (e is FormatException || e is IndexOutOfRangeException || e is OverflowException)
        {
            System.Console.WriteLine("error: " + string.Join(" ", words) + ": " + e.Message);
        }
    }

    /// <summary>
    /// Builds the items as a host does, in a 16-byte vector whose first, last and end pointers are
    /// 32-bit values at offsets 4, 8 and 12, then frees it: the radar keeps its own copy.
    /// </summary>
    static void Update(int x, int y, float angle, string[] words)
    {
        int count = words.Length - 4;
        RadarItem* items = (RadarItem*)@new((uint)(count * sizeof(RadarItem)));
        byte* vector = (byte*)@new(16);
        *(int*)(vector + 4) = (int)items;
        *(int*)(vector + 8) = *(int*)(vector + 12) = (int)(items + count);
        try
        {
            for (int i = 0; i < count; i++)
            {
                string[] xy = words[4 + i].Split(',');
                items[i].x = int.Parse(xy[0]);
                items[i].y = int.Parse(xy[1]);
            }
            Radar.Console.Update(x, y, angle, count == 0 ? null : (ItemVector*)vector);
        }
        finally
        {
            delete(items);
            delete(vector);
        }
    }
}
