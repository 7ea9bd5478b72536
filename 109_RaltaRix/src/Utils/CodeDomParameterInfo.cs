/*
 * Holds one parameter's name, CLR type, CodeDOM direction and position, and turns them into a
 * CodeParameterDeclarationExpression for generated code. The main constructor checks name and type
 * once. All setters are private, so an instance never changes after construction. The shorter
 * constructors chain into the main one with a position of -1, and the two-argument form also uses
 * default(FieldDirection), which is FieldDirection.In.
 */
using System;
using System.CodeDom;

namespace RaltaRix.Utils
{
    /// <summary>
    /// Extended parameter information with Direction component.
    /// </summary>
    public class CodeDomParameterInfo
    {
        #region Constructors
        /// <summary>
        /// constructor.
        /// </summary>
        /// <param name="name">Name of the operation.</param>
        /// <param name="type">The type.</param>
        /// <param name="direction">Direction.</param>
        /// <param name="position">Numerical position of the operation.</param>
        public CodeDomParameterInfo(string name, Type type, FieldDirection direction, int position)
        {
            // An empty name is rejected along with a null one, and both raise
            // ArgumentNullException.
            if (string.IsNullOrEmpty(name))
            {
                throw new ArgumentNullException("name");
            }

            if (type == null)
            {
                throw new ArgumentNullException("type");
            }

            Name = name;
            Type = type;
            Direction = direction;
            // Position is stored as given and nothing here checks its range; -1 is what the
            // shorter overloads pass when no position is known.
            Position = position;
        }

        /// <summary>
        /// constructor.
        /// </summary>
        /// <param name="name">Name of the operation.</param>
        /// <param name="type">The type.</param>
        /// <param name="direction">The direction.</param>
        public CodeDomParameterInfo(string name, Type type, FieldDirection direction)
            : this(name, type, direction, -1)
        { }

        /// <summary>
        /// constructor.
        /// </summary>
        /// <param name="name">Name of the operation.</param>
        /// <param name="type">THe type.</param>
        public CodeDomParameterInfo(string name, Type type)
            : this(name, type, default(FieldDirection), -1)
        { }
        #endregion

        #region Properties
        /// <summary>
        /// Gets/Sets the Name of the operation.
        /// </summary>
        public string Name
        {
            get;
            private set;
        }

        /// <summary>
        /// gets/Sets the particular type.
        /// </summary>
        public Type Type
        {
            get;
            private set;
        }

        /// <summary>
        /// Gets/Sets The Direction.
        /// </summary>
        public FieldDirection Direction
        {
            get;
            private set;
        }

        /// <summary>
        /// Gets.Sets Position.
        /// </summary>
        public int Position
        {
            get;
            private set;
        }
        #endregion

        #region Operations
        /// <summary>
        /// Creates CodeParameterDeclarationExpression.
        /// </summary>
        /// <returns>CodeParameterDeclarationExpression.</returns>
        public CodeParameterDeclarationExpression ToCodeExpression()
        {
            // Position is not carried into the expression. Only type, name and direction reach the
            // generated declaration, and the (Type, string) constructor records the type as a
            // CodeTypeReference.
            var par = new CodeParameterDeclarationExpression(Type, Name);
            par.Direction = Direction;
            return par;
        }
        #endregion
    }
}
