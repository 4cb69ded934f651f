/*
 * Streams one session-held item back to the browser on first load, looked up by the Id query value
 * and labelled with the Type query value. A string entry is written as text and any other entry is
 * written as raw bytes. A missing entry yields a short Danish notice instead. The archive page
 * fills these session slots before it links here.
 */
using System;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;

using talrenix.dk.Transportlag.TSHandler;


namespace talrenix.dk.Transportlag.TSElektroniskArkiv
{
    public partial class ShowImage : System.Web.UI.Page
    {
        protected void Page_Load(object sender, EventArgs e)
        {
            string requestID = string.Empty;
            string mimeCode = string.Empty;
            string textString = string.Empty;
            byte[] imageBytes;

            Type responseType = null;

            if (!IsPostBack)
            {
                requestID = Request.QueryString["Id"];
                mimeCode = Request.QueryString["Type"];

                // No session entry under this key means there is nothing to send, so only the
                // notice text is written.
                if (Session[requestID] == null)
                {
                    Response.ContentType = null;
                    Response.Write("Intet bilag er vedlagt, elementet er tomt.");
                }
                else
                {
                    // Comparing type names separates the XML text stored for an original document
                    // from the byte arrays stored for embedded attachments.
                    responseType = Session[requestID].GetType();
                    //Check if Response is XML or other
                    if (responseType.Name == typeof(string).Name)
                    {
                        //** XBRL **
                        textString = (string)Session[requestID];
                        Response.ContentType = mimeCode;
                        Response.Write(textString);
                    }
                    else
                    {
                        // An empty Type value is replaced by null before it is assigned as the
                        // content type of the binary response.
                        if (mimeCode == "")
                        {
                            mimeCode = null;
                        }

                        //** Payload **
                        imageBytes = (byte[])Session[requestID];
                        Response.ContentType = mimeCode;
                        Response.BinaryWrite(imageBytes);
                    }
                }
                // Ending the response here stops any page markup from being appended after the
                // written content.
                Response.End();
            }
        }
    }
}
