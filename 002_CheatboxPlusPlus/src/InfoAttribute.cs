/*
 * Attribute holding a text note that NullableField shows as a tooltip.
 */
using System;

namespace CheatboxPlusPlus
{
    class InfoAttribute : Attribute
    {
        public InfoAttribute(string info)
        {
            this.info = info;
        }

        public string info;
    }
}
