// Stand-in for the game's servers: the mailbox (items sent by serial codes, or by gifts that found
// the bag full), listed and claimed from the account's mail.
using System;
using System.Collections.Generic;
using System.Linq;

public partial class GameServer
{
    /// <summary>The unclaimed mail, newest first, with the seconds since each was sent.</summary>
    [Rpc("Mail.getMailData")]
    JSONObject getMailData(JSONObject jData)
    {
        Account acc = player(jData);
        if (acc == null) return fail("is_mail", BAD_ACCOUNT);
        DateTime dtNow = now;
        JSONArray jArrMail = new JSONArray();
        foreach (MailRecord mail in acc.m_listMail.Where(m => !m.m_bClaimed).OrderByDescending(m => m.m_iMailId))
        {
            jArrMail.Add(reply("mail_id", mail.m_iMailId, "item", mail.m_item.toJson(), "msg", mail.m_strMsg,
                "elapse_time", Math.Max(0, (int)(dtNow - mail.m_dtSent).TotalSeconds)));
        }
        return reply("is_mail", true, "mail", jArrMail);
    }

    /// <summary>
    /// Claims the listed mails of the account that are still unclaimed: points, money and exp are
    /// added; a bag item goes into the bag while it has room, else stays in the mail. Fails when
    /// nothing could be claimed.
    /// </summary>
    [Rpc("Mail.getMailItem")]
    JSONObject getMailItem(JSONObject jData)
    {
        Account acc = player(jData);
        if (acc == null) return fail("is_mail", BAD_ACCOUNT);
        JSONArray jArrMailId = jData.optJSONArray("mail_id") ?? new JSONArray();
        HashSet<int> setMailId = new HashSet<int>();
        for (int i = 0; i < jArrMailId.Count; i++) setMailId.Add(jArrMailId.optInt(i));
        List<MailRecord> listMail = acc.m_listMail.Where(m => !m.m_bClaimed && setMailId.Contains(m.m_iMailId)).ToList();
        if (listMail.Count == 0) return fail("is_mail", "郵件不存在或已領取！");
        int iClaimed = 0;
        foreach (MailRecord mail in listMail)
        {
            if (mail.m_item.isBagItem && acc.bagItemNum >= acc.m_iBagSize) continue;
            acc.give(mail.m_item, now);
            mail.m_bClaimed = true;
            iClaimed++;
        }
        if (iClaimed == 0) return fail("is_mail", "背包空間不足！");
        return reply("is_mail", true, "point", acc.m_iPoint, "money", acc.m_iMoney, "bag_item_num", acc.bagItemNum);
    }
}
