/*
 * Builds a translator in one of two ways: from a control target Type, an express target and its
 * member prototype, or from a stored translator entry. Neither method returns anything.
 */
using RaltaRix.CrossPlatform.Prototypes;
using System;

namespace RaltaRix.Adapters.ExpressTranslators
{
    public interface IExpressTranslatorCreator
    {
        void CreateTranslator(Type controlTargetType, IExpressTarget expressTarget, TypePrototypeSlim typePrototype);
        void CreateTranslatorFromStore(IExpressTranslatorEntry entry);
    }
}
