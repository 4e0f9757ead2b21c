/*
 * Opens the device mail client with a prefilled mailto URL, escaping the subject and body first.
 */
using System;
using UnityEngine;

public class SendMail
{
   public static readonly string UnifySubjectTag = "[UnifyConnect]:";
       
       public static void OnSendMailButtonPressed(string mailTo, string subject, string mailBody){ 
           subject = MailEscapeURL (subject);
           mailBody = MailEscapeURL(mailBody);
           Application.OpenURL ("mailto:" + mailTo + "?subject=" + subject + "&body=" + mailBody);
   }
 
   static string MailEscapeURL (string url)
   {
       // EscapeURL turns spaces into +, which mailto links do not decode back to spaces, so they
       // become %20.
       return WWW.EscapeURL(url).Replace("+","%20");
   }
}
