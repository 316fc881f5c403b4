/*
 * Holds one sent command and its reply for display, with generated properties raising change
 * notifications so that Time follows CreateDate and ReplyString follows Reply. The reply may be a
 * string or a raw byte array. ReplyString shows bytes as space-separated hex, and ReadAs
 * reinterprets them as hex strings, bytes or floats. Bound commands copy either side to the
 * clipboard or open a detail window on this same record.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using OSACommunicationAssistant.Views;
using System;
using System.Linq;
using System.Windows;


namespace OSACommunicationAssistant.ViewModels
{
    public partial class CommunicationRecordElement : ObservableObject
    {
        [ObservableProperty]
        string _command;

        [ObservableProperty]
        [NotifyPropertyChangedFor(nameof(ReplyString))]
        object _reply;
        public string ReplyString
        {
            get
            {
                // Reply must be non-null here because GetType is called on it; the bytes 0x1A,
                // 0x2B render as "1A 2B".
                if (Reply.GetType() == typeof(string))
                    return Reply.ToString() ?? "";
                else if (Reply.GetType() == typeof(byte[]))
                    return BitConverter.ToString((byte[])Reply).Replace("-", " ");
                else
                    return Reply.ToString() ?? "";
            }
        }

        [ObservableProperty]
        [NotifyPropertyChangedFor(nameof(Time))]
        private DateTime _createDate;
        public string Time
        {
            get
            {
                // Uses a 24-hour clock with seconds and no date, for example 14:05:09.
                return CreateDate.ToString("HH:mm:ss");
            }
        }

        public CommunicationRecordElement(string command, string reply)
        {
            Command = command;
            Reply = reply;
            CreateDate = System.DateTime.Now;
        }

        public CommunicationRecordElement(string command)
        {
            Command = command;
            // Starts as an empty string so ReplyString has a value before SetReply fills it.
            Reply = "";
            CreateDate = System.DateTime.Now;
        }

        /// <summary>
        /// 设置回显
        /// </summary>
        public void SetReply(object reply)
        {
            Reply = reply;
        }

        /// <summary>
        /// 复制发送内容
        /// </summary>
        [RelayCommand]
        private void CopyCommand()
        {
            CopyToClipboard(Command);
        }

        /// <summary>
        /// 复制返回内容
        /// </summary>
        [RelayCommand]
        private void CopyReply()
        {
            CopyToClipboard(ReplyString);
        }

        /// <summary>
        /// 复制
        /// </summary>
        private static void CopyToClipboard(string contents)
        {
            // Null or empty text leaves the clipboard untouched.
            if (!string.IsNullOrEmpty(contents))
            {
                Clipboard.SetText(contents);
            }
        }

        /// <summary>
        /// 查看内容
        /// </summary>
        [RelayCommand]
        private void CheckLogDetail()
        {
            // Each call opens another non-modal window bound to this record.
            LogDetailView logDetailView = new LogDetailView(this);
            logDetailView.Show();
        }

        public T[]? ReadAs<T>()
        {
            // String replies give null; only byte replies can be reinterpreted.
            if (Reply is not byte[] bytes)
            {
                return null;
            }

            if (typeof(T) == typeof(string))
            {
                // Each byte becomes two uppercase hex digits, so 0x0A gives "0A".
                return bytes.Select(b => b.ToString("X2")).ToArray() as T[];
            }
            else if (typeof(T) == typeof(byte))
            {
                // Returns the reply array itself, not a copy.
                return bytes as T[];
            }
            else if (typeof(T) == typeof(float))
            {
                // Leftover bytes past a multiple of four are dropped, so 10 bytes give 2 floats.
                int floatCount = bytes.Length / 4;
                float[] result = new float[floatCount];
                for (int i = 0; i < floatCount; i++)
                {
                    // Bytes are read in the machine's native byte order.
                    result[i] = BitConverter.ToSingle(bytes, i * 4);
                }
                return result as T[];
            }
            else
            {
                throw new InvalidOperationException("Unsupported type: " + typeof(T).Name);
            }
        }
    }
}
