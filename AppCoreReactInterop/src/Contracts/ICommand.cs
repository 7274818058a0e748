/*
 * Contract for objects that render themselves as a JavaScript statement string.
 */
namespace App.Core.ReactInterop.Contracts;

public interface ICommand
{
    string Evaluate();
}
