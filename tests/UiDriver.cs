/*
 * 测试用的界面驱动。被测程序从 Application.StartupPath（Mono下即命令行第一个参数所在目录）读写文件，
 * 所以测试在子进程 mono Tests.exe 中运行它的 Main，使该目录为测试输出目录。
 * 驱动依次应答程序打开的每个窗口，并把窗口内容打印到标准输出，供测试检查。
 * 用法：Tests.exe 程序集 "窗口名:操作;窗口名:操作;..." [程序参数...]，每一步等到该名称的窗口在最前时执行（消息框的名称为空）。
 * 操作以逗号分隔：DialogResult 的名称设置对话框结果，名称=值 设置控件文字，Close 关闭窗口，其他为要点击的按钮名。
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;

namespace Tests
{
    public static class UiDriver
    {
        [STAThread]
        public static void Main(string[] args)
        {
            // args[0] is the assembly and args[1] the step list; the remaining arguments go to the
            // program's Main. Steps run in order, and each waits in the queue until its window is
            // in front.
            Queue<string> steps = new Queue<string>(args[1].Split(';'));
            // The watcher is a background thread while this thread runs the program's message
            // loop, so the watcher never keeps the process alive.
            Thread watcher = new Thread(() => Watch(steps));
            watcher.IsBackground = true;
            watcher.Start();
            // Returns when the program's Main does. Output is then flushed for Run, and Exit ends
            // the process even if other threads are still running.
            Assembly.LoadFrom(args[0]).EntryPoint.Invoke(null, new object[] { args.Skip(2).ToArray() });
            Console.Out.Flush();
            Environment.Exit(0);
        }

        /// <summary>
        /// 在子进程中运行程序，返回它打印的内容；超过30秒未结束则结束它
        /// </summary>
        public static string Run(string program, string steps, params string[] args)
        {
            string dir = AppDomain.CurrentDomain.BaseDirectory;
            ProcessStartInfo info = new ProcessStartInfo("mono", "\"" + Path.Combine(dir, "Tests.exe") + "\" " + string.Join(" ", new[] { program, steps }.Concat(args).Select(a => "\"" + a + "\"")));
            info.UseShellExecute = false;
            info.RedirectStandardOutput = true;
            info.WorkingDirectory = dir;
            using (Process process = Process.Start(info))
            {
                // Output is read asynchronously before waiting, so a child with a full pipe
                // doesn't stall. After 30 s the child is killed, and whatever it printed is still
                // returned.
                System.Threading.Tasks.Task<string> output = process.StandardOutput.ReadToEndAsync();
                if (!process.WaitForExit(30000))
                {
                    process.Kill();
                }
                return output.Result;
            }
        }

        private static void Watch(Queue<string> steps)
        {
            Form last = null;
            while (steps.Count > 0)
            {
                // Polls every 300 ms. OpenForms is read off the UI thread, so an
                // InvalidOperationException from the collection changing is ignored and the poll
                // retried.
                Thread.Sleep(300);
                try
                {
                    // The last visible form with a handle counts as the front window. last keeps
                    // one form from taking two steps, and message boxes have an empty Name, which
                    // matches steps such as ":OK".
                    Form top = Application.OpenForms.Cast<Form>().LastOrDefault(f => f.Visible && f.IsHandleCreated);
                    string[] step = steps.Peek().Split(new[] { ':' }, 2);
                    if (top != null && top != last && top.Name == step[0])
                    {
                        steps.Dequeue();
                        last = top;
                        // Acts on the form's own thread through BeginInvoke, because controls may
                        // be touched only there.
                        top.BeginInvoke(new Action(() => Act(top, step[1])));
                    }
                }
                catch (InvalidOperationException)
                {
                }
            }
        }

        private static void Act(Form form, string step)
        {
            // A form with a msgbox_text field is treated as a message box, and its text is printed
            // instead of its control tree.
            FieldInfo message = form.GetType().GetField("msgbox_text", BindingFlags.NonPublic | BindingFlags.Instance);
            Console.WriteLine("WINDOW " + form.Name + ": " + (message != null ? message.GetValue(form) : Texts(form)));
            foreach (string op in step.Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries))
            {
                DialogResult result;
                string[] pair = op.Split(new[] { '=' }, 2);
                // Operations are tried in order: a DialogResult name such as "Yes" or "OK", then
                // name=value, then Close, then a button name. A control that is not found makes
                // the [0] index throw.
                if (Enum.TryParse(op, out result))
                {
                    form.DialogResult = result;
                }
                else if (pair.Length == 2)
                {
                    form.Controls.Find(pair[0], true)[0].Text = pair[1];
                }
                else if (op == "Close")
                {
                    form.Close();
                }
                else
                {
                    ((Button)form.Controls.Find(op, true)[0]).PerformClick();
                }
            }
        }

        private static string Texts(Control control)
        {
            // Prints each control's text followed by its children in brackets, recursively, such
            // as "Form[label[] button[]]". A ListView lists its rows instead, each with its
            // subitems joined by "|", such as "readme.txt|1.0.1|...".
            IEnumerable<string> texts = control.Controls.Cast<Control>().Select(Texts);
            if (control is ListView)
            {
                texts = ((ListView)control).Items.Cast<ListViewItem>().Select(i => string.Join("|", i.SubItems.Cast<ListViewItem.ListViewSubItem>().Select(s => s.Text)));
            }
            return control.Text + "[" + string.Join(" ", texts) + "]";
        }
    }
}
