/*
 * Transforms a list of InputProviders under a given mapping id, with a separate Reset entry point.
 */
using System.Collections.Generic;

namespace Engine
{
    public interface IInputTransformer
    {
        void Reset();
        void Transform(List<InputProvider> list, int mappingId);
    }
}
