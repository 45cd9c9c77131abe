/*
 * Callback interface whose one method receives a chat text string.
 */
using System;

namespace socketplugin
{
    public interface chatListener
    {
        void donechat(String text);
       
    }
}
