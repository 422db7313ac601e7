/*
 * Separate initialization interface for loading the input service's configs asynchronously.
 */
using Cysharp.Threading.Tasks;

namespace Code.Infrastructure.Input
{
    public interface IInputServiceInitializer
    {
        UniTask LoadConfigs();
    }
}
