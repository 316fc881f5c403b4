/*
 * Backs the about window. It captures the assembly name and version, loads open-source license
 * entries from an embedded JSON resource, and owns one hidden license window that it reuses. Each
 * command logs its start. It then either shows that license window, owned by the open info window,
 * or hands a URL or path to the shell so the default handler opens it.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Newtonsoft.Json;
using OSACommunicationAssistant.Helpers;
using OSACommunicationAssistant.Models;
using OSACommunicationAssistant.Views;
using System.Diagnostics;
using System.Reflection;
using System.Windows;

namespace OSACommunicationAssistant.ViewModels
{
    internal partial class InfoWindowViewModel : ObservableRecipient
    {
        #region フィールド・プロパティ
        /// <summary>
        /// Created once with the view model and afterwards only hidden or shown, so repeated opens
        /// reuse the same window and its state.
        /// </summary>
        private OssWindowView _ossWindowView = new OssWindowView();

        #region 基本情報
        /// <summary>
        /// ウィンドウタイトル
        /// </summary>
        [ObservableProperty]
        private string _title = $"关于 {App.AssemblyName}";
        /// <summary>
        /// アプリケーション名（同上）
        /// </summary>
        [ObservableProperty]
        private string _assembly = App.AssemblyName;
        /// <summary>
        /// バージョン
        /// </summary>
        [ObservableProperty]
        private string _version;
        #endregion

        #region OSSライブセンス
        /// <summary>
        /// 取得したOSSライセンス情報
        /// </summary>
        [ObservableProperty]
        private List<OssLicenseModel> _ossLicenses;
        #endregion
        #endregion

        #region コンストラクタ
        public InfoWindowViewModel()
        {
            var assembly = System.Reflection.Assembly.GetExecutingAssembly();
            this._version = assembly.GetName().Version.ToString();

            // Read once here, so a missing resource or bad JSON makes the constructor throw.
            _ossLicenses = GetOssLicenses();

            // The license window binds to this same view model, so its lists and links use
            // OssLicenses and the commands below.
            _ossWindowView.DataContext = this;
            _ossWindowView.Visibility = Visibility.Hidden;
        }

        /// <summary>
        /// ossライセンスのJSONファイル読み込み
        /// </summary>
        /// <returns>ossライセンス配列</returns>
        private List<OssLicenseModel> GetOssLicenses()
        {
            App.Logger.MethodStartLog(NLog.LogLevel.Info);

            // The helper returns the resource as text; it is parsed as an array and copied into a
            // list.
            return JsonConvert.DeserializeObject<OssLicenseModel[]>(EmbeddedResourceHelper.ReadJsonFromResource(App.OssJsonFullPath)).ToList();
        }
        #endregion

        #region コマンド
        /// <summary>
        /// Ossライブセンス内容画面
        /// </summary>
        [RelayCommand]
        private void OpenOssWindow()
        {
            App.Logger.MethodStartLog(NLog.LogLevel.Info);

            // 情報ウィンドウ取得
            var infoWindow = Application.Current.Windows.OfType<InfoWindowView>().FirstOrDefault();
            // 親ウィンドウに情報ウィンドウを設定し、モードレスで表示
            if (_ossWindowView.Owner != infoWindow)
            {
                // Reassigned only when a different info window instance is open. An owned window
                // stays above its owner and minimizes with it.
                _ossWindowView.Owner = infoWindow;
            }

            // Showing by visibility rather than ShowDialog keeps the window modeless, so the info
            // window stays usable.
            _ossWindowView.Visibility = Visibility.Visible;
        }

        /// <summary>
        /// フォント配布元をデフォルトブラウザで開く
        /// </summary>
        [RelayCommand]
        private void OpenFontLicense()
        {
            App.Logger.MethodStartLog(NLog.LogLevel.Info);

            // UseShellExecute must be true for the shell to open a URL in the default browser
            // instead of trying to run it as a program.
            Process.Start(new ProcessStartInfo { FileName = App.FontLicenseURL, UseShellExecute = true });
        }

        /// <summary>
        /// ソフトウェアの配布宣言をデフォルトブラウザで開く
        /// </summary>
        [RelayCommand]
        private void OpenSoftwareDeclaration()
        {
            App.Logger.MethodStartLog(NLog.LogLevel.Info);

            // The shell opens the path with whatever application is associated with it.
            Process.Start(new ProcessStartInfo { FileName = App.SoftwareDeclarationPath, UseShellExecute = true });
        }

        /// <summary>
        /// 引数のURLをデフォルトブラウザで開く
        /// </summary>
        /// <param name="url">リンク先のURL</param>
        [RelayCommand]
        private void OpenOssURL(string url)
        {
            App.Logger.MethodStartLog(NLog.LogLevel.Info);

            // The URL comes from the binding's command parameter and is passed to the shell
            // unchanged.
            Process.Start(new ProcessStartInfo { FileName = url, UseShellExecute = true });
        }

        /// <summary>
        /// 引数のURLをデフォルトブラウザで開く
        /// </summary>
        /// <param name="url">リンク先のURL</param>
        [RelayCommand]
        private void OpenOssLicenseURL(string url)
        {
            App.Logger.MethodStartLog(NLog.LogLevel.Info);

            // Works the same way as OpenOssURL, for the license link of an entry.
            Process.Start(new ProcessStartInfo { FileName = url, UseShellExecute = true });
        }
        #endregion
    }
}
