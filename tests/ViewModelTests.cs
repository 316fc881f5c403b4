using DorvaVan;
using DorvaVan.Models;
using Instrument;
using Newtonsoft.Json;
using OSACommunicationAssistant.Helpers;
using OSACommunicationAssistant.Models;
using OSACommunicationAssistant.Models.ShortcutCommands;
using OSACommunicationAssistant.ViewModels;
using Xunit;

namespace OSACommunicationAssistant.Tests
{
    /// <summary>
    /// The view models' non-WPF paths, through the app's own assembly and its shipped JSON files.
    /// </summary>
    public class ViewModelTests
    {
        private readonly StandIn _instrument = TestInstrument.Instance;

        private static CorresponderViewModel CreateCorresponder()
        {
            Directory.SetCurrentDirectory(AppContext.BaseDirectory);
            return new CorresponderViewModel();
        }

        [Fact]
        public void CorresponderSendsQueriesResendsAndDeletes()
        {
            var vm = CreateCorresponder();
            ConnectorService.Instance.Connect(ConnectionArgs.CreateVXI11("127.0.0.1", 0));
            try
            {
                Assert.False(vm.SendCommand.CanExecute(null));
                vm.CommandText = ScpiEngine.PointsHeader + " 4";
                vm.SendCommand.Execute(null);
                vm.CommandText = ScpiEngine.PointsHeader + "?";
                vm.SendCommand.Execute(null);
                vm.CommandText = ScpiEngine.TraceQuery + " TRA";
                vm.SendCommand.Execute(null);

                Assert.Equal(3, vm.Records.Count);
                Assert.Equal("", vm.Records[0].Reply);
                Assert.Equal("4", vm.Records[1].Reply);
                Assert.Equal(16, Assert.IsType<byte[]>(vm.Records[2].Reply).Length);

                vm.ResendCommand.Execute(vm.Records[1]);
                Assert.Equal((ScpiEngine.PointsHeader + "?", "4"), (vm.Records[3].Command, vm.Records[3].ReplyString));
                vm.DeleteLogCommand.Execute(vm.Records[0]);
                Assert.Equal(3, vm.Records.Count);
                vm.ClearLogCommand.Execute(null);
                Assert.Empty(vm.Records);
            }
            finally
            {
                ConnectorService.Instance.Disconnect();
            }
        }

        [Fact]
        public void ShippedShortcutCommandsGetTheirParameters()
        {
            var commands = CreateCorresponder().ShortcutCommandsList;
            var identify = commands.Single(command => command.Command == "*IDN?");
            Assert.True(identify.IsQuery);
            Assert.Empty(identify.ShortcutCommandParameterList);

            var trace = commands.Single(command => command.Command == ":TRACE:DATA:Y? <trace>");
            var parameter = Assert.Single(trace.ShortcutCommandParameterList);
            Assert.Equal("<trace>", parameter.Name);
            Assert.Contains("TRA", parameter.OptionsList);
            Assert.All(commands.Where(command => command.IsParamRequired), command => Assert.NotEmpty(command.ShortcutCommandParameterList));
        }

        [Fact]
        public void PopupPreviewsAndConfirmsTheCommand()
        {
            var trace = CreateCorresponder().ShortcutCommandsList.Single(command => command.Command == ":TRACE:DATA:Y? <trace>");
            var vm = new CommandSetupPopupViewModel(trace);
            Assert.Equal(":TRACE:DATA:Y? <trace>", vm.CommandDisplayStr);

            vm.ParamList[0].Value = "TRB";
            Assert.Equal(":TRACE:DATA:Y? TRB", vm.CommandDisplayStr);
            Assert.Equal(":TRACE:DATA:Y? TRB", vm.ConfirmedCommand);

            vm.ParamList[0].Value = "";
            Assert.Equal(":TRACE:DATA:Y? <trace>", vm.CommandDisplayStr);
            Assert.Equal(":TRACE:DATA:Y? ", vm.ConfirmedCommand);

            var noOptions = System.Text.Json.JsonSerializer.Deserialize<List<ShortcutCommandParameter>>("""[{ "Name": "<n>" }]""")!;
            var popup = new CommandSetupPopupViewModel(new CommonCommand(new ShortcutCommand { Command = "X <n>", IsParamRequired = true }, noOptions));
            Assert.Empty(Assert.Single(popup.ParamList).Options);
        }

        [Fact]
        public void LogDetailShowsBytesHexFloatsAndWrappedText()
        {
            byte[] reply = [.. BitConverter.GetBytes(1.5f), .. BitConverter.GetBytes(-2f), 0x0A, 0xFF, 1, 2];
            var vm = new LogDetailViewModel(new CommunicationRecordElement(ScpiEngine.TraceQuery) { Reply = reply });

            var bytes = Assert.IsType<List<DataMatrixLineModel<byte>>>(vm.DataGridItemsSource);
            Assert.Equal(2, bytes.Count);
            Assert.Equal(((byte)0x0A, (byte)0xFF, (byte)0), (bytes[1].Data1, bytes[1].Data2, bytes[1].Data7));

            vm.CurrentDisplayType = MatrixDisplayType.Hex;
            var hex = Assert.IsType<List<DataMatrixLineModel<string>>>(vm.DataGridItemsSource);
            Assert.Equal(("0A", "FF", null), (hex[1].Data1, hex[1].Data2, hex[1].Data7));

            vm.CurrentDisplayType = MatrixDisplayType.Float;
            var floats = Assert.Single(Assert.IsType<List<DataMatrixLineModel<float>>>(vm.DataGridItemsSource));
            Assert.Equal((1.5f, -2f, 0f), (floats.Data1, floats.Data2, floats.Data5));

            vm.CurrentDisplayType = MatrixDisplayType.ASCII;
            Assert.Null(vm.DataGridItemsSource);

            var text = new LogDetailViewModel(new CommunicationRecordElement("*IDN?", "A;B;C"));
            Assert.Equal("A;B;C", text.ReplyString);
            text.AutoWrap = true;
            Assert.Equal("A\nB\nC", text.ReplyString);
            Assert.Empty(text.MatrixByte);
        }

        [Fact]
        public void RecordReadsBytesAsHexFloatsOrNothing()
        {
            var record = new CommunicationRecordElement("*IDN?");
            Assert.Equal("", record.ReplyString);
            record.SetReply(new byte[] { 0x1A, 0x2B, 0, 0, 0, 0, 0, 0, 0x80, 0x3F });
            Assert.Equal("1A 2B 00 00 00 00 00 00 80 3F", record.ReplyString);
            Assert.Equal(["1A", "2B", "00", "00", "00", "00", "00", "00", "80", "3F"], record.ReadAs<string>()!);
            Assert.Equal(2, record.ReadAs<float>()!.Length);
            Assert.Throws<InvalidOperationException>(() => record.ReadAs<int>());

            record.SetReply("text");
            Assert.Null(record.ReadAs<byte>());
        }
    
        [Fact]
        public void EmbeddedLicencesReadIntoTheModel()
        {
            var json = EmbeddedResourceHelper.ReadJsonFromResource("OSACommunicationAssistant.Licenses.OSSLicenses.json");
            var licenses = JsonConvert.DeserializeObject<OssLicenseModel[]>(json)!;
            Assert.Contains(licenses, license => license.Name == "NLog" && license.License == "BSD-3-Clause" && license.LicenseURL.StartsWith("https://"));
        }

        [Fact]
        public void LoggerWritesExceptionsAndMethodStartsIntoTheFolder()
        {
            var folder = Directory.CreateTempSubdirectory().FullName;
            var logger = LoggerHelper.CreateLogger(folder);
            logger.ExceptionLog(new InvalidOperationException("instrument gone"));
            logger.MethodStartLog(NLog.LogLevel.Info);
            var text = File.ReadAllText(Assert.Single(Directory.GetFiles(folder)));
            Assert.Contains("instrument gone", text);
            Assert.Contains("System.InvalidOperationException", text);
            Assert.Contains(nameof(LoggerWritesExceptionsAndMethodStartsIntoTheFolder) + " start", text);
        }
    }
}
