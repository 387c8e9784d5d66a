using System.Collections.Generic;

namespace Midavex.SDK.Facebook
{
    /**
     * @~english
     * @brief   KGFacebookActionType
     * @~korean
     * @brief   KGFacebookActionType
     */
    public enum KGFacebookActionType
    {
        None,
        Send,
        AskFor,
        Turn,
    }

    /**
     * @~english
     * @brief   KGFacebookHTTPMethod
     * @~korean
     * @brief   KGFacebookHTTPMethod
     */
    public enum KGFacebookHTTPMethod
    {
        Get,
        Post,
        Delete,
    }

    /**
     * @~english
     * @brief   KGResultWithFacebookIdsCallback
     * @~korean
     * @brief   KGResultWithFacebookIdsCallback
     */
    public delegate void KGResultWithFacebookIdsCallback(KGResult result, List<string> facebookIds);

    /**
     * @~english
     * @brief   KGResultWithResultDataCallback
     * @~korean
     * @brief   KGResultWithResultDataCallback
     */
    public delegate void KGResultWithResultDataCallback(KGResult result, object resultData);
}
