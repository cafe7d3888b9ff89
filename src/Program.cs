/*
 * Runs a background voice-command launcher. It reads config.json from beside the executable and
 * puts every phrase listed there into one speech grammar. When a phrase is recognized, it runs the
 * matching entries' commands through cmd.exe. Recognition keeps running while the main thread sits
 * in a Windows Forms message loop that owns a tray icon with Config and Exit items. The file is
 * read only at startup, so edits made through Config take effect on the next launch.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Json;
using System.Speech.Recognition;
using System.Text;
using System.Windows.Forms;
using System.Drawing;
using System.Collections.Generic;
using System.Reflection;

internal class Program
{
    private static void Main()
    {
        string jsonFilePath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "config.json");

        // Without the file there is nothing to listen for, so a notice is sent through msg.exe and
        // the program returns before any recognizer or tray icon exists.
        if (!File.Exists(jsonFilePath))
        {
            using (Process process = new())
            {
                process.StartInfo = new ProcessStartInfo
                {
                    FileName = "msg.exe",
                    Arguments = "* Make sure 'config.json' file exists in the same folder.",
                    CreateNoWindow = true,
                    UseShellExecute = true,
                    WindowStyle = ProcessWindowStyle.Hidden
                };
                process.Start();
            }
            return;
        }

        string jsonFile = File.ReadAllText(jsonFilePath);
        List<VoiceCommand> tasks = DeserializeJson<List<VoiceCommand>>(jsonFile);

        Choices commands = new();
        foreach (var t in tasks)
        {
            // All phrases from all entries go into one flat Choices set, so each recognized
            // utterance is exactly one of the listed phrases.
            foreach (var inputKey in t.input)
            {
                commands.Add(inputKey);
            }
        }

        GrammarBuilder builder = new();
        builder.Append(commands);
        Grammar grammar = new(builder);

        using (SpeechRecognitionEngine recognizer = new())
        {
            recognizer.LoadGrammar(grammar);
            recognizer.SetInputToDefaultAudioDevice();

            recognizer.SpeechRecognized += (s, e) =>
            {
                // Both sides are lowercased, so a configured "Open Notepad" still matches a result
                // of "open notepad".
                string recognizedText = e.Result.Text.ToLower();
                try
                {
                    foreach (var task in tasks)
                    {
                        foreach (var inputKey in task.input)
                        {
                            // Every task that lists the heard phrase runs, each at most once.
                            if (recognizedText == inputKey.ToLower())
                            {
                                using (Process process = new())
                                {
                                    process.StartInfo = new ProcessStartInfo
                                    {
                                        FileName = "cmd.exe",
                                        Arguments = $"/C {task.command}",
                                        WindowStyle = ProcessWindowStyle.Hidden,
                                        CreateNoWindow = true,
                                        UseShellExecute = true
                                    };
                                    // Start does not wait for the command to finish, and disposing
                                    // the Process object afterwards does not stop the launched
                                    // program.
                                    process.Start();
                                }
                                GC.Collect();
                                GC.WaitForPendingFinalizers();
                                break;
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    Console.WriteLine($"Error executing command: {ex.Message}");
                }
            };

            // Multiple mode keeps recognizing after each result, and the call returns at once so
            // the tray loop can take this thread. The using block keeps the engine alive while
            // that loop runs.
            recognizer.RecognizeAsync(RecognizeMode.Multiple);
            RunSystemTray(jsonFilePath);
        }
    }

    private static Icon LoadIconFromResource()
    {
        using Stream iconStream = Assembly.GetExecutingAssembly().GetManifestResourceStream("aicm.Resources.ico.ico");
        if (iconStream != null)
        {
            return new Icon(iconStream);
        }
        return SystemIcons.Application;
    }

    private static void RunSystemTray(string jsonFilePath)
    {
        Application.EnableVisualStyles();
        Application.SetCompatibleTextRenderingDefault(false);

        NotifyIcon trayIcon = new()
        {
            Icon = LoadIconFromResource(),
            Text = "AICM",
            Visible = true
        };

        ContextMenuStrip contextMenu = new();
        ToolStripMenuItem configMenuItem = new("Config");
        configMenuItem.Click += (s, e) =>
        {
            using Process process = new();
            process.StartInfo = new ProcessStartInfo
            {
                FileName = "cmd.exe",
                Arguments = $"/C start \"\" \"{jsonFilePath}\"",
                WindowStyle = ProcessWindowStyle.Hidden,
                CreateNoWindow = true,
                UseShellExecute = true
            };
            process.Start();
        };

        contextMenu.Items.Add(configMenuItem);

        ToolStripMenuItem exitMenuItem = new("Exit");
        exitMenuItem.Click += (s, e) =>
        {
            trayIcon.Visible = false;
            trayIcon.Dispose();
            Application.Exit();
            // This ends the whole process, including the speech engine still recognizing in the
            // background.
            Environment.Exit(0);
        };
        contextMenu.Items.Add(exitMenuItem);

        trayIcon.ContextMenuStrip = contextMenu;

        Application.Run();
    }

    public static T DeserializeJson<T>(string json)
    {
        using (var stream = new MemoryStream(Encoding.UTF8.GetBytes(json)))
        {
            // The JSON keys must match the member names exactly, such as "input" and "command".
            return (T)new DataContractJsonSerializer(typeof(T)).ReadObject(stream);
        }
    }
}

/// <summary>
/// One config entry looks like {"input":["open notepad"],"command":"notepad"}, and the file holds
/// an array of such entries.
/// </summary>
[DataContract]
class VoiceCommand
{
    [DataMember] public List<string> input { get; set; }
    [DataMember] public string command { get; set; }
}
