namespace GooglePlayGames.BasicApi
{
    /// <summary>
    /// Positive ResponseStatus values count as success. Zero and negative values count as failure.
    /// </summary>
    public class CommonTypesUtil
    {
        /// <summary>
        /// Statuses the is success.
        /// </summary>
        /// <returns><c>true</c>, if is success was statused, <c>false</c> otherwise.</returns>
        /// <param name="status">Status.</param>
        public static bool StatusIsSuccess(ResponseStatus status)
        {
            // All success values are > 0
            return (status > 0);
        }
    }
}
