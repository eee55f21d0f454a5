using System.Collections.Generic;
using System.Linq;
using Braroro.Elvovia.TC.Omnia.ScatsAdapter.DataModel;
using Braroro.Elvovia.TC.Omnia.ScatsAdapter.Tools;

namespace Braroro.Elvovia.TC.Omnia.ScatsAdapter.Parser
{
	/// <summary>
	/// Class responsible for parsing site graphics within a Elvovia TC Omnia system
	/// </summary>
	public class SiteGraphicsRequest : ScatsRequest
    {
        public override MessageType MessageType => MessageType.SiteGraphics;

        #region Public Properties
        /// <summary>
        /// Selected site
        /// </summary>
        /// <example>3050, 3051</example>
        /// <default>MandatoryField</default>
        public int SiteId { get; set; }
        #endregion

        /// <summary>
        /// Body is a zero byte followed by the site id as word bytes.
        /// </summary>
        protected override byte[] GetMessageBody()
        {
            List<byte> messageBody = new List<byte>
            {
                (byte)0
            };

            // The cast keeps only the low 16 bits, for example 65537 becomes 1, so range checking
            // is left to ValidationError.
            messageBody.AddRange(ScatsUtils.UshortToWordBytes((ushort)SiteId));
            return messageBody.ToArray();
        }

        protected override string ValidationError()
        {
            return ScatsValidation.SiteIdValidation(SiteId, true);
        }
    }
}
