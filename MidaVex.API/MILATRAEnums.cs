/*
 * Declares language code choices and log type categories for the API.
 */
using System;

namespace MidaVex.API
{
    public enum MILATRALanguageCode
    {
        device,
        en,
        ko,
        ja,
        zh_hant,
        zh_hans
    }

    public enum MILATRALogType
    {
       Action,
       Network,
       Round,
       Item,
       Resource
    }
}
