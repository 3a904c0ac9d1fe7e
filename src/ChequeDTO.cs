/*
 * Layout read from ChequeContent.json: text lines printed before and after the payment QR code,
 * each with a font size.
 */
using System.Collections.Generic;

namespace LormeDor.Front.CryptoMixin
{
    public class ChequeDTO
    {
        public List<ChequeLine> ChequeLinesBefore { get; set; }
        public List<ChequeLine> ChequeLineAfter { get; set; }
    }
    public class ChequeLine
    {
        public string Text { get; set; }
        public int FontSize { get; set; }
    }
}
