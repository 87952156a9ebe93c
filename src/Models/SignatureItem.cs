/*
 * Pairs a signature title with its HTML; both stay null when the parameterless constructor is
 * used.
 */
using TalraTecApi.Model;

namespace TalraTec.Models
{
    public class SignatureItem
    {
        public string Title { get; set; }
        public string Html { get; set; }

        public SignatureItem()
        {

        }

        public SignatureItem(string title, string html)
        {
            this.Title = title;
            this.Html = html;
        }
    }
}
