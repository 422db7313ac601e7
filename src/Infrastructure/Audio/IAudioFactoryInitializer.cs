/*
 * Separate initialization interface for loading the audio factory's configs asynchronously.
 */
using Cysharp.Threading.Tasks;

namespace Code.Infrastructure.Audio
{
    public interface IAudioFactoryInitializer
    {
        UniTask LoadConfigs();
    }
}
