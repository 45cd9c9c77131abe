/*
 * Callback interface receiving player details, weapon and hat IDs, rates and lagtime.
 */
using System;

namespace socketplugin
{
    public interface seachmatchListener
    {
        void doneseachmatch(String country,String name,int weaponid,int hatid,int winrate,int winstreak, double lagtime);
    }
}
