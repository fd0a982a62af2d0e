/*
 * Extends the standard TextBox with two string properties that read and write entries of its
 * inline Style collection, so they render as text-align and ime-mode inside the style attribute
 * instead of being kept as separate state.
 */
using System.Web ;
using System.Web.UI ;
using System.Web.UI.WebControls ;
using System.ComponentModel ;

namespace obmeVan
{
	[
		ToolboxData("<{0}:TextBoxEx runat=server></{0}:TextBoxEx>")
	]
	[
		DefaultProperty("Text")
	]
	public class TextBoxEx : System.Web.UI.WebControls.TextBox
	{
		[
			Bindable(true)
		]
		[
			Category("Appearence")
		]
		[
			DefaultValue("")
		]
		[
			Description("文字の配置位置。\nleft:左詰め\nright:右詰め\ncenter:中央")
		]

		public string TextAlign
		{
			get 
			{
				return this.Style["text-align"] ;
			}
			set
			{
				this.Style["text-align"]  = value ; 
			}
		}

		[
			Bindable(true)
		]
		[
			Category("Behavior")
		]
		[
			DefaultValue("")
		]
		[
			Description("IMEモード。\nactive:ON\ninactive:OFF\ndisabled:無効")
		]

		public string ImeMode
		{
			get 
			{
				return this.Style["ime-mode"] ;
			}
			set
			{
				this.Style["ime-mode"]  = value ; 
			}
		}
	}
}
