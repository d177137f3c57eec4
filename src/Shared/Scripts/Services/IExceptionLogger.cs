namespace Shared.Scripts.Services
{
    /// <summary>
    /// A crash reporter fed by the ExceptionService: each logged exception, and the errors before
    /// it as breadcrumbs.
    /// </summary>
    public interface IExceptionLogger
    {
        void AddBreadcrumb(string breadCrumb);
        void LogException(string name, string reason, string stackTrace);
    }
}
