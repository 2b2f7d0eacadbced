/*
 * Module kinds. InputOutput's value 3 equals Input (1) OR Output (2).
 */
namespace SafeIOConfigurator.DataModels
{
    public enum ModuleType
    {
        Input = 1,
        Output = 2,
        InputOutput = 3
    }
}
