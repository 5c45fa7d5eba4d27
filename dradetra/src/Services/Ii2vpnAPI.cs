/*
 * Declares the asynchronous contract for guest user creation, login, logout, password change,
 * delete, feedback and application data calls. Each call returns a Task of OperationResult
 * wrapping a DTO, so every result comes back in one shape.
 */
using dradetra.Services.DTOs.Authentication;
using dradetra.Services.DTOs.Feedback;
using dradetra.Services.DTOs.Shared;
using dradetra.Services.helper;
using System;
using System.Threading.Tasks;

namespace dradetra.Services {
    /// <summary>
    /// Extends IDisposable, so whoever holds an implementation should dispose it when finished, for
    /// example with a using statement.
    /// </summary>
    public interface Ii2vpnAPI : IDisposable {

        /// <summary>
        /// Generate guest user
        /// </summary>
        Task<OperationResult<GuestUser>> GenerateGuestUserAsync();

        /// <summary>
        /// Login
        /// </summary>
        Task<OperationResult<LoginDto>> LoginAsync(string email, string password);

        /// <summary>
        /// Get Application Data
        /// </summary>
        Task<OperationResult<ApplicationDataDto>> ApplicationDataAsync();

        /// <summary>
        /// Submit Feedback
        /// </summary>
        Task<OperationResult<FeedbackDto>> FeedbackAsync(string name, string email, string content);

        /// <summary>
        /// LogoutAsync
        /// </summary>
        Task<OperationResult<LogoutDto>> LogoutAsync();

        /// <summary>
        /// Change Password
        /// </summary>
        Task<OperationResult<ErrorMessageDto>> ChangePasswordAsync(
            string password,
            string new_password,
            string confirmation_password);

        /// <summary>
        /// Takes only the current password, and returns an ErrorMessageContainterDto rather than
        /// the ErrorMessageDto that ChangePasswordAsync returns.
        /// </summary>
        Task<OperationResult<ErrorMessageContainterDto>> DeleteAsync(string password);
    }
}
