/*
 * At application start, puts the "est" connection string from the configuration and the function
 * schema "dbo" into Application state, where Login and each estComCls built with Application can
 * read them.
 */
using System;
using System.Configuration;
using ralvatecCommCls;

namespace example
{
    /// <summary>
    /// estComCls の接続先と関数スキーマを設定
    /// </summary>
    public class Global : System.Web.HttpApplication
    {
        protected void Application_Start( object sender, EventArgs e )
        {
            Application[estC.APP_CONNSTR] = ConfigurationManager.ConnectionStrings["est"].ConnectionString;
            Application[estC.APP_FUNCUSER] = "dbo";
        }
    }
}
