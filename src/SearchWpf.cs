/*
 * Asset picker window for a Mixin payment. On construction it loads the top assets and shows one
 * button per asset. Choosing an asset converts the order total into that asset's amount, using the
 * cached currency rate and the asset's USD price. It then prints a receipt with a Mixin pay QR
 * code laid out from ChequeContent.json and raises a static flag. The payment processor polls that
 * flag and then reads TraceId, AssetRef and Amount, which are static so that both sides see the
 * same values.
 */
using LormeDor.Front.UI;
using MixinSdk.Bean;
using Newtonsoft.Json;
using Resto.Front.Api;
using Resto.Front.Api.Data.Cheques;
using Resto.Front.Api.Data.Device;
using Resto.Front.Api.UI;
using Resto.Framework.Common.Print.Tags.Xml;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Globalization;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;
using System.Windows.Media;
using LormeDor.Front.CryptoMixin.DTOs;
using System.IO;
using System.Xml.Linq;
using Resto.Front.Api.Data.Print;

namespace LormeDor.Front.CryptoMixin
{
    /// <summary>
    /// Raises PropertyChanged with the name Assets each time the list is replaced, so WPF bindings
    /// read it again.
    /// </summary>
    internal class WPFNotify : INotifyPropertyChanged
    {
        private List<Asset> assets;
        public List<Asset> Assets
        {
            get
            {
                return assets;
            }
            set
            {
                assets = value;
                OnPropertyChanged("Assets");
            }
        }
        public event PropertyChangedEventHandler PropertyChanged;

        public void OnPropertyChanged([System.Runtime.CompilerServices.CallerMemberName] string prop = "")
        {
            if (PropertyChanged != null) PropertyChanged(this, new PropertyChangedEventArgs(prop));
        }
    }

    public partial class SearchWpf : Window
    {
        /// <summary>
        /// Filled from the Mixin top assets list. GetRef and GetPrice search it by display name.
        /// </summary>
        public List<Asset> Assets;
        public static decimal OrderSum;
        public static string TraceId;
        public static string AssetRef;
        public static decimal Amount;
        /// <summary>
        /// These static flags outlive each window. The constructor resets both, so a choice or
        /// cancel left over from a previous payment does not end the next wait at once.
        /// </summary>
        public static bool Closewpf = false;
        public static bool Cancelwpf = false;

        public SearchWpf()
        {
            this.InitializeComponent();
            Closewpf = false;
            Cancelwpf = false;
            Topmost = true;

            // The fetch runs on a pool thread, but Wait blocks the UI thread until it finishes, so
            // the window cannot respond while assets load.
            Task.Run(() =>
            {
                ApiClient.Client restClient = new ApiClient.Client();
                Assets = restClient.GetAssets();

            }).Wait();

            while (Assets == null)
            {
                Task.Delay(5).Wait();
            }
            // Each button carries only the asset name as its content. The click handler maps that
            // name back to the asset's id and price.
            for (int i = 0; i < Assets.Count; i++)
            {
                Button assetButton = new Button()
                {
                    Content = Assets[i].name,
                    Background = Brushes.White,
                    Height= 45
                };
                assetButton.Click += Button_ChooseClick;
                stack.Children.Add(assetButton);
                // Called once per asset. It writes ChequeContent.json only when the file is
                // missing, so later calls just re-parse the existing file.
                CreateChequeJson();
            }
        }

        /// <summary>
        /// Sets both flags, which the payment thread's wait loop reads to stop waiting on this
        /// window.
        /// </summary>
        private void Button_CencelClick(object sender, RoutedEventArgs e)
        {
            this.Close();
            Closewpf = true;
            Cancelwpf = true;
        }

        private void Button_ChooseClick(object sender, RoutedEventArgs e)
        {
            Button btn = (Button)sender;
            PluginContext.Log.Info(btn.Content.ToString());

            // The window is closed first. The handler still runs to completion, and the static
            // values set below outlive the window.
            this.Close();

            AssetRef = GetRef(btn.Content.ToString());
            // A fresh GUID for each choice becomes the transfer trace id. The QR code carries it,
            // and PaySilently looks it up.
            TraceId = Guid.NewGuid().ToString();
            string price_usd = GetPrice(btn.Content.ToString());


            PluginContext.Log.Info("TraceId = " + TraceId);

            // берем курс валюты из документа
            Currency currencyObject;
            using (StreamReader reader = new StreamReader(Path.Combine(PluginContext.Integration.GetDataStorageDirectoryPath(), "Currency.json")))
            {
                currencyObject = JsonConvert.DeserializeObject<Currency>(reader.ReadToEnd());

            };
            decimal currency = decimal.Parse(currencyObject.Data.AEDUSD, CultureInfo.InvariantCulture);
            
            // Converts the order total with the cached rate, then divides by the asset's USD
            // price. For example, OrderSum 100, rate 0.27 and price_usd 2 give 100 * 0.27 / 2 =
            // 13.5.
            Amount = OrderSum * currency / decimal.Parse(price_usd, CultureInfo.InvariantCulture);
            PluginContext.Log.Info($"amount = {OrderSum}*{currency}/{price_usd} = {Amount}");

            // decimal.ToString follows the current culture, so a comma separator is turned into a
            // dot: 13,5 becomes 13.5 in the link.
            string qr_text = "mixin://pay?recipient=YOUR_RECIPIENT_ID&asset=" + AssetRef + "&amount=" + Amount.ToString().Replace(",", ".") + "&trace=" + TraceId + "";

            PluginContext.Log.Info(qr_text);

            AddQrToBill(qr_text);
            // This flag is set last because PaySilently reads TraceId, AssetRef and Amount as soon
            // as it flips, so they must already hold this choice's values.
            Closewpf = true;

        }

        public bool CloseWpfValue()
        {
            return Closewpf;
        }
        public bool CancelWpfValue()
        {
            return Cancelwpf;
        }
        /// <summary>
        /// Reads ResultSum from the order with this id. PaySilently calls this in the same callback
        /// as Show, before any click can compute Amount.
        /// </summary>
        public void GetSum(Guid orderId)
        {
            OrderSum = PluginContext.Operations.GetOrderById(orderId).ResultSum;
        }
        public string Trace()
        {
            return TraceId;
        }
        /// <summary>
        /// Linear search by display name. If several assets share a name, the last match wins.
        /// </summary>
        public string GetRef(string assetName)
        {
            string assetReference = "";
            foreach (Asset a in Assets)
            {
                if (a.name == assetName)
                {
                    assetReference = a.asset_id.ToString();
                }
            }
            PluginContext.Log.Info(assetReference);
            return assetReference;
        }




        /// <summary>
        /// Same name search as GetRef. It returns the price_usd string unparsed, and the caller
        /// parses it with the invariant culture.
        /// </summary>
        public string GetPrice(string assetName) {
            string price = "";
            foreach (var a in Assets)
            {
                if (a.name == assetName)
                {
                    price = a.price_usd;
                }
            }
            PluginContext.Log.Info(price);
            return price;
        }

        /// <summary>
        /// Wraps the QR block in a doc element and prints it on every cash register returned by
        /// GetCashRegisterInfos. Any exception is logged and null is returned instead, so a print
        /// failure does not stop the click handler from setting Closewpf.
        /// </summary>
        private static ReceiptSlip AddQrToBill(string qrCode)
        {
            try
            {
                var doc = new ReceiptSlip();
                var root = new XElement("doc");
                var qr = MakeQr(qrCode);
                root.Add(qr);
                doc.Doc = root;
                var cashRegisterInfos = PluginContext.Operations.GetCashRegisterInfos();
                foreach (var cashRegisterInfo in cashRegisterInfos)
                {
                    PluginContext.Operations.PrintReceiptCheque(cashRegisterInfo.Id, doc.Doc);
                }
                return doc;
            }
            catch(Exception ex)
            {
                PluginContext.Log.Error($"addToQr{ex}");
                return null;
            }
        }

        /// <summary>
        /// The output order is fixed: the configured before lines, then the QR element, then the
        /// after lines. A missing or malformed ChequeContent.json, or a null line list, is caught
        /// here and logged, and the method returns null.
        /// </summary>
        public static XElement[] MakeQr(string qr)
        {
            try
            {
                ChequeDTO chequeContent;
                using (StreamReader reader = new StreamReader(System.IO.Path.Combine(PluginContext.Integration.GetDataStorageDirectoryPath(), "ChequeContent.json")))
                {
                    chequeContent = JsonConvert.DeserializeObject<ChequeDTO>(reader.ReadToEnd());

                };
                List<XElement> xElements = new List<XElement>();
                xElements.AddRange(MakeTextLinesQr(chequeContent.ChequeLinesBefore));
                xElements.Add(new QRCode(qr));
                xElements.AddRange(MakeTextLinesQr(chequeContent.ChequeLineAfter));
                PluginContext.Log.Info("QR код успешно сформирован");
                return xElements.ToArray();
            }
            catch(Exception ex)
            {
                PluginContext.Log.Error($"Error in MakeQr {ex}");
                return null;
            }
        }

        /// <summary>
        /// Each line becomes a centred element whose font tag follows FontSize 0, 1 or 2. Any other
        /// size drops that line with a warning rather than failing the receipt.
        /// </summary>
        private static List<XElement> MakeTextLinesQr(List<ChequeLine> ChequeLines)
        {
            List<XElement> xElements = new List<XElement>();
            foreach (var line in ChequeLines)
            {
                if (line.FontSize == 0)
                {
                    xElements.Add(new Center(new F0(line.Text.ToString())));
                }
                else if (line.FontSize == 1)
                {
                    xElements.Add(new Center(new F1(line.Text.ToString())));
                }
                else if (line.FontSize == 2)
                {
                    xElements.Add(new Center(new F2(line.Text.ToString())));
                }
                else
                {
                    PluginContext.Log.Warn("Размер шрифта в конфигурации должен быть 0, 1 или 2. Проверьте файл конфигурации чеков.");
                }
            }
            return xElements;
        }


        /// <summary>
        /// Writes a default layout only if the file is absent, so an edited file is never
        /// overwritten. An existing file is parsed only as a check, and a parse failure is shown as
        /// an error message without throwing.
        /// </summary>
        private static void CreateChequeJson()
        {
            string path = System.IO.Path.Combine(PluginContext.Integration.GetDataStorageDirectoryPath(), "ChequeContent.json");
            if (!File.Exists(path))
            {
                using (StreamWriter sw = new StreamWriter(path, false))
                {
                    sw.WriteLine("{\"ChequeLinesBefore\":[{\"Text\":\"Scan QR code to pay with any crypto \",\"FontSize\":0},{\"Text\":\"&#xA;\",\"FontSize\":0}, {\"Text\":\"currency in Mixin app\",\"FontSize\":0},  {\"Text\":\"&#xA;\",\"FontSize\":0}],\"ChequeLineAfter\":[{\"Text\":\"&#xA;\",\"FontSize\":0} , {\"Text\":\"Powered by Mixin\",\"FontSize\":1}]}");
                };
            }
            else
            {
                try
                {
                    using (StreamReader reader = new StreamReader(System.IO.Path.Combine(PluginContext.Integration.GetDataStorageDirectoryPath(), "ChequeContent.json")))
                    {
                        var chequeObject = JsonConvert.DeserializeObject<ChequeDTO>(reader.ReadToEnd());
                    }
                }
                catch
                {
                    PluginContext.Operations.AddErrorMessage("Error DeserializeObject ChequeContent.json", "CryptoMixin");
                    PluginContext.Log.Error("Error DeserializeObject ChequeContent.json");
                }
            }
        }
    }

}
