/*
 * Extends the standard Button so that, after its own markup, it writes hidden inputs holding
 * script snippets and an inline script that wraps the button's client onclick with them. Four
 * ViewState-backed properties choose the snippets, and Render reads them once per request. A
 * designer renders a plain Button copy, so the design surface shows no script.
 */
using System;
using System.Web ;
using System.Web.UI ;
using System.Web.UI.WebControls ;
using System.Web.UI.Design ;
using System.ComponentModel ;
using System.Drawing ;
using System.Text ;



namespace obmeVan
{
	[
		ToolboxData("<{0}:ButtonEx runat=server Text=ButtonEx></{0}:ButtonEx>"),
		ToolboxBitmap( typeof(ButtonEx) ),
		Designer("obmeVan.ButtonExDesigner")
	]
	public class ButtonEx : System.Web.UI.WebControls.Button
	{
		[
			Bindable(true)
		]
		[
			Category("Behavior")
		]
		[
			DefaultValue("true")
		]
		[
			Description("自動生成onclickスクリプトの前にFooterMsgをクリアするか。")
		]
		public bool clrFooterMsg
		{
			get 
			{
				Object ret = this.ViewState["clrFooterMsg"] ;
				//値が保存されていればそれを返却、なければ常にtrueを返却
				return (ret == null || (bool)ret); 
			}
			set
			{
				this.ViewState["clrFooterMsg"] = value ; 
			}
		}

		[
			Bindable(true)
		]
		[
			Category("Behavior")
		]
		[
			DefaultValue("false")
		]
		[
			Description("自動生成onclickスクリプトの後にフォームのクリアを行うか。")
		]
		public bool clrForm
		{
			get 
			{
				Object ret = this.ViewState["clrForm"] ;
				//値が保存されていればそれを返却、なければ常にfalseを返却
				return (ret!=null && (bool)ret); 
			}
			set
			{
				this.ViewState["clrForm"] = value ; 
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
			Description("自動生成onclickスクリプトの前に実行するJavaScriptです。")
		]
		public string BeforeOnClick
		{
			get 
			{
				Object ret = this.ViewState["BeforeOnClick"] ;
				//値が保存されていればそれを返却、なければ空文字を返却
				return (ret!=null ? (string)ret : String.Empty); 
			}
			set
			{
				this.ViewState["BeforeOnClick"] = value ; 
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
			Description("Validiate後のOnClick実行スクリプト")
		]
		public string AfterOnClick
		{
			get 
			{
				Object ret = this.ViewState["AfterOnClick"] ;
				//値が保存されていればそれを返却、なければ空文字を返却
				return (ret!=null ? (string)ret : String.Empty); 
			}
			set
			{
				this.ViewState["AfterOnClick"] = value ; 
			}
		}

		protected override void Render(HtmlTextWriter w)
		{
			// The button markup is written first, so the script that follows can look the button
			// up by ClientID, the id it renders.
			base.Render(w);

			// Snippets travel in hidden inputs so they can be HTML-encoded into attribute values;
			// the browser decodes them, so .value yields the raw script text.
			StringBuilder html = new StringBuilder();

			//一時保存域に、追加js用のコードを編集
			if(clrFooterMsg)
			{
				// Ids are UniqueID plus a suffix, e.g. btn1_clrFooterMsg; the script below finds
				// them by the same ids, so the suffixes here and there must match.
				html.Append("<input type=\"hidden\" id=\"") ;
				html.Append(this.UniqueID);
				html.Append("_clrFooterMsg\" value=\"");
				html.Append(this.Context.Server.HtmlEncode("clrFooterMsg();"));
				html.Append("\"/>");
			}
			if(clrForm)
			{
				html.Append("<input type=\"hidden\" id=\"") ;
				html.Append(this.UniqueID);
				html.Append("_clrForm\" value=\"");
				html.Append(this.Context.Server.HtmlEncode("clrForm();"));
				html.Append("\"/>");
			}

			// BeforeClick and AfterClick inputs are written even when empty, because the script
			// always reads them and getElementById would otherwise return null.
			html.Append("<input type=\"hidden\" id=\"") ;
			html.Append(this.UniqueID);
			html.Append("_BeforeClick\" value=\"");
			html.Append(this.Context.Server.HtmlEncode(BeforeOnClick));
			html.Append("\"/>");
			
			html.Append("<input type=\"hidden\" id=\"") ;
			html.Append(this.UniqueID);
			html.Append("_AfterClick\" value=\"");
			html.Append(this.Context.Server.HtmlEncode(AfterOnClick));
			html.Append("\"/>");
			
			//js用コードを編集
			html.Append("<script language=\"javascript\">");
			//既存onclickイベントの退避
			html.Append("document.getElementById(\"");
			// The existing handler, whatever onclick the base markup set, is kept as a property on
			// the element so the new handler can still call it through this.
			html.Append(this.ClientID);
			html.Append("\").OriginalOnClick=document.getElementById(\"");
			html.Append(this.ClientID);
			html.Append("\").onclick;");
			//既存onclickイベントの書き換え
			html.Append("document.getElementById(\"");
			html.Append(this.ClientID);
			// Order: clear footer message, BeforeOnClick, original onclick (if any), AfterOnClick, clear
			// form. Each snippet must end with a semicolon, or the joined text will not parse.
			html.Append("\").onclick=new Function(document.getElementById(\"");
			// new Function is evaluated at page load, so the body is fixed from the hidden values
			// then; e.g. with UniqueID btn1, clrFooterMsg on, clrForm off and BeforeOnClick
			// "a();", the body is clrFooterMsg();a();this.OriginalOnClick&&this.OriginalOnClick();
			// followed by the AfterOnClick text.
			html.Append(this.UniqueID);
			if(clrFooterMsg)
			{
				html.Append("_clrFooterMsg\").value+document.getElementById(\"");
				html.Append(this.UniqueID);
			}
			// Inside the handler this is the button, and the && guard skips the call when there
			// was no original onclick.
			html.Append("_BeforeClick\").value+\"this.OriginalOnClick&&this.OriginalOnClick();\"");
			html.Append("+document.getElementById(\"");
			html.Append(this.UniqueID);
			html.Append("_AfterClick\").value");
			if(clrForm)
			{
				html.Append("+document.getElementById(\"");
				html.Append(this.UniqueID);
				html.Append("_clrForm\").value");
			}
			html.Append(");</script>");

			w.Write(html.ToString());
		}
	}

	internal class ButtonExDesigner : System.Web.UI.Design.ControlDesigner
	{
		public override string GetDesignTimeHtml()
		{
			ButtonEx obj = (ButtonEx)this.Component;

			System.IO.StringWriter sw = new System.IO.StringWriter();
			HtmlTextWriter writer = new HtmlTextWriter(sw);

			//Renderingに使用するボタン
			Button tmp = new Button();
			// Only base attributes and style are copied, so the preview shows the button's look
			// without the hidden inputs or script.
			tmp.CopyBaseAttributes(obj);
			tmp.ApplyStyle(obj.ControlStyle);

			if (obj.Text.Length > 0)
			{
				tmp.Text = obj.Text;
			}
			else
			{
				// An empty Text would draw a blank button, so the ID in brackets is shown instead,
				// e.g. [ButtonEx1].
				tmp.Text = "[" + obj.ID + "]";
			}

			//ボタンのレンダリング
			tmp.RenderControl(writer);
			return sw.ToString();
		}
	}
}
