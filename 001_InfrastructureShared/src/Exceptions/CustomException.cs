/*
 * Exception carrying a numeric code and a message field separate from Message.
 */
namespace InfrastructureShared.Exceptions;

public class CustomException : Exception
{
    public int ErrorCode;
    public string ErrorMessage = string.Empty;
}
