/*
 * Entry point that passes the shared DependencyFactory instance to ServiceProgram.Main and awaits
 * it.
 */
namespace Braroro.Elvovia.TC.Omnia.ScatsAdapter
{
    using System.Threading.Tasks;
    using Braroro.Elvovia.Libs.DependencyInjection;
    using Braroro.Elvovia.TC.Libs.MicroserviceChassis;

    public static class Program
    {
        public static async Task Main()
        {
            await ServiceProgram.Main(DependencyFactory.Instance);
        }
    }
}
