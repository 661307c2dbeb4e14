namespace Valdero.Execution
{
}
