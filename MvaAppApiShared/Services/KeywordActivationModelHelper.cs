/*
 * Checks that keyword models are complete and compares them by value field by field, because
 * KeywordActivationModel does not override equality.
 */
using MvaAppApiShared.Settings;

namespace MvaAppApiShared.Services
{
    public interface IKeywordActivationModelHelper
    {
        bool IsKeywordActivationModelInvalid(KeywordActivationModel model);
        bool AreEqual(KeywordActivationModel first, KeywordActivationModel second);
    }

    public class KeywordActivationModelHelper : IKeywordActivationModelHelper
    {
        /// <summary>
        /// A model is invalid when it is null or lacks its name, GUID or culture.
        /// </summary>
        public bool IsKeywordActivationModelInvalid(KeywordActivationModel model)
        {
            return model == null
                || string.IsNullOrEmpty(model.DisplayName)
                || string.IsNullOrEmpty(model.Guid)
                || model.CultureInfo == null;
        }

        public bool AreEqual(KeywordActivationModel first, KeywordActivationModel second)
        {
            if (first == null || second == null)
            {
                // If at least one argument is null, the result is true only when both are null.
                return first == second;
            }

            // Strings compare with ==, so a null DisplayName and an empty one count as different
            // here, even though IsKeywordActivationModelInvalid treats both as missing.
            return first.DisplayName == second.DisplayName
                && first.Guid == second.Guid
                && Equals(first.CultureInfo, second.CultureInfo);
        }
    }
}
