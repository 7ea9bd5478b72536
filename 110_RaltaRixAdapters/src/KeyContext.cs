/*
 * Keeps a stack of keys, wrapping plain strings as SimpleKey. Constructors push their arguments in
 * order, so the last argument ends up on top and is the first one seen by Top and Pop. Reverse
 * flips the stack so the first-pushed key is on top, and Clone builds a new context whose stack
 * has the same order.
 */
using System;
using System.Collections.Generic;

namespace RaltaRix.Adapters
{
    using RaltaRix.Design;
    using System.Collections;

    /// <summary>
    /// Summary description for KeyContext.
    /// </summary>
    public class KeyContext : ICloneable
    {
        /// <summary>
        /// Field mKeys
        /// </summary>
        Stack<Key> mKeys;

        public KeyContext()
        {
            mKeys = new Stack<Key>();
        }

        public KeyContext(string key) : this()
        {
            mKeys.Push(new SimpleKey(key));
        }

        /// <summary>
        /// For the keys "a", "b", "c", Top returns "c" and Pop takes them back out in the order c,
        /// b, a.
        /// </summary>
        public KeyContext(params string[] keys) : this()
        {
            foreach (string key in keys)
                mKeys.Push(new SimpleKey(key));
        }

        public KeyContext(Key key) : this()
        {
            mKeys.Push(key);
        }

        public KeyContext(params Key[] keys) : this()
        {
            foreach (Key key in keys)
                mKeys.Push(key);
        }

        public int Count
        {
            get { return mKeys.Count; }
        }

        public void Push(string key)
        {
            mKeys.Push(new SimpleKey(key));
        }

        public void Push(Key key)
        {
            mKeys.Push(key);
        }

        /// <summary>
        /// Pop and Top throw InvalidOperationException on an empty context.
        /// </summary>
        public Key Pop()
        {
            return mKeys.Pop();
        }

        public Key Top()
        {
            return mKeys.Peek();
        }

        /// <summary>
        /// Reverses the order of the mKeys. This only
        /// should be done one time per instance of an object.
        /// I.e., set the keys, reverse, translate, clear.
        /// </summary>
        public void Reverse()
        {
            // With zero or one key, the order is already the same either way.
            if (Count < 2)
                return;

            // Popping from one stack and pushing onto another reverses the order: a, b, c with c
            // on top becomes a stack with a on top.
            Stack<Key> newStack = new Stack<Key>(mKeys.Count);
            while (mKeys.Count > 0)
                newStack.Push(mKeys.Pop());

            mKeys = newStack;
        }

        public object Clone()
        {
            // Stack.CopyTo writes the top element at index 0, so pushing from the last index back
            // to 0 rebuilds the same order in the clone.
            Key[] keys = new Key[mKeys.Count];
            mKeys.CopyTo(keys, 0);
            KeyContext context = new KeyContext();
            for (int i = keys.Length-1; i >= 0; i--)
                context.Push(keys[i]);
            return context;
        }
    }
}
