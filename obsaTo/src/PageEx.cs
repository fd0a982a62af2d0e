/*
 * Gates each request on the session user level: OnLoad redirects to a timeout page when the
 * session holds no level, or to a level-error page when the level lacks the ReqLvl bits. Otherwise
 * it builds the shared helper, optionally clears the footer message and runs the normal Load.
 * Render optionally marks responses uncacheable, and settings persist in ViewState.
 */
using System;
using System.Web;
using System.ComponentModel;
namespace obsaTo
{
	/// <summary>
	/// ページクラスをカスタマイズ　プロパティー　追加
	/// </summary>
	public class PageEx : System.Web.UI.Page
	{
		/// <summary>
		/// Assigned only in OnLoad after the level check passes, so it stays null on redirected
		/// requests.
		/// </summary>
		public ralvatecCommCls.estComCls cCom;
		#region　プロパティー
		/// <summary>
		/// クライアントキャッシュを無効化
		/// </summary>
		[Bindable(true), CategoryAttribute("Behavior"), DefaultValue(true), 
		Description("クライアントキャッシュを無効化します。\nTrue:無効")]
		public bool NoCache
		{
			get
			{
				object o =this.ViewState["NOCACHE"];
				if (o == null)
					return true;
				else return (bool)o;
			}
			set {this.ViewState["NOCACHE"]=value;}
		}

		/// <summary>
		/// フッターメッセージを初期化
		/// </summary>
		[Bindable(true), CategoryAttribute("Behavior"), DefaultValue(true),
		Description("Load時にフッターメッセージを初期化する。\nTrue:する")]
		public bool clrFMsg
		{
			get
			{
				object o =this.ViewState["CLRFMSG"];
				if (o == null)
					return true;
				else return (bool)o;
			}
			set {this.ViewState["CLRFMSG"]=value;}
		}
		/// <summary>
		/// ページ表示に必要なレベル
		/// </summary>
		[Bindable(true), CategoryAttribute("Behavior"), DefaultValue(0),
		Description("ページ表示に必要な権限レベル")]
		public int ReqLvl
		{
			get
			{
				object o =this.ViewState["REQLVL"];
				// An unset value yields 0, which lets every logged-in user through the check in
				// OnLoad.
				if (o == null)
					return 0;
				else return (int)o;
			}
			set {this.ViewState["REQLVL"]=value;}
		}
		#endregion
		#region　*** デフォルトメソッド ***
		/// <summary>
		/// ヘッダー情報の出力
		/// </summary>
		/// <param name="writer"></param>
		protected override void Render(System.Web.UI.HtmlTextWriter writer)
		{
			// Set before base.Render writes the page output.
			if (NoCache)
				Response.Cache.SetCacheability(HttpCacheability.NoCache);
			base.Render(writer);
		}
		/// <summary>
		/// Load処理
		/// </summary>
		/// <param name="e"></param>
		protected override void OnLoad(EventArgs e)
		{
			//Sessionタイムアウト判定
			if (Session["UserLvl"] != null)
			{
				//ユーザーレベルの判定
				int lvl = (int)Session["UserLvl"];
				// Every bit of ReqLvl must be set in the user's level: with level 5 and ReqLvl 4,
				// 5 & 4 = 4 passes, while with ReqLvl 6, 5 & 6 = 4 fails.
				if ((lvl & ReqLvl) == ReqLvl)
				{
					//共通処理クラスのインスタンス化
					cCom = new ralvatecCommCls.estComCls(Application, Session, this.Page) ;
					//フッターメッセージをクリアする
					if (clrFMsg) cCom.clrFooterMsg();
					//継承元のOnLoadを実施
					base.OnLoad(e);
				}
				else
				{
					//ユーザーレベルエラー画面へ遷移
					Response.Redirect("estUserLvlErr.htm");
				}
			}
			else
			{
				//Sessionタイムアウト画面へ遷移
				Response.Redirect("estTimeOutErr.htm");
			}
		}
		#endregion
	}
}
