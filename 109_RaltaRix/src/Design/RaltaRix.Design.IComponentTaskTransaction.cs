/*
 * A batch of task changes that ends with either Commit or Cancel.
 */
using RaltaRix.Solution;

namespace RaltaRix.Design;

public interface IComponentTaskTransaction
{
    void Commit();
    void Cancel();
}
