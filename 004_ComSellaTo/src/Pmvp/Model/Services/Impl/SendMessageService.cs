/*
 * Opens the phone's SMS compose screen with the recipients and message filled in.
 */
#region ================================================== using =
using System.Collections.Generic;
using Microsoft.Phone.Tasks;

using Com.SellaTo.Pmvp.Model.Services;
using Com.SellaTo.Utils;
#endregion using

namespace Com.SellaTo.Pmvp.Model.Services.Impl
{
	public class SendMessageService: ISendMessageService
	{
		#region ================================================== fields and properties =
		#endregion fields and properties

		#region ================================================== methods =
		public bool Send (IEnumerable<string/*e164 number*/> recips, string msg)
		{
			// The recipients are formatted by Print with a "; " separator into the To field.
			SmsComposeTask task = new SmsComposeTask () {To = recips.Print ("; "), Body = msg};
			task.Show ();
			
			// True only means the composer was shown, not that the user sent the message.
			return true;
		}

		public void Dispose ()
		{
		}
		#endregion methods
	}
}
