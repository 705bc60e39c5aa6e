/*
 * Contract a module class implements so it can be run with one string parameter.
 */
namespace InfrastructureShared.Interfaces;

public interface IFunctions
{
    bool ModuleRun(string param);
}
