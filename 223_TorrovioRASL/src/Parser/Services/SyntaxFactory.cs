namespace Torrovio.RASL.Parser.Services;

using Torrovio.Core.Services;
using Torrovio.RaltaRix;
using Torrovio.RASL.Parser.SyntaxCreators;
using Torrovio.RASL.Syntax;
using Torrovio.Shared;

/// <summary>
/// This class provides the implementation of the ISyntaxFactory interface.
/// </summary>
[Service(typeof(ISyntaxFactory), ServiceType.Scoped)]
public class SyntaxFactory(IDIProvider diProvider) : ISyntaxFactory
{
    /// <summary>
    /// The DI Provider.
    /// </summary>
    private readonly IDIProvider mDIProvider = diProvider;

    /// <summary>
    /// This list holds all implementations of ISyntaxCreator.
    /// </summary>
    private IEnumerable<ISyntaxCreator> mSyntaxCreators;

    /// <summary>
    /// Keeps track of the number of InvalidSyntax blocks that have been created.
    /// </summary>
    private int mInvalidSyntaxCounter = 0;

    /// <summary>
    /// List used to hold TODOs generated for syntaxes we can't create.
    /// </summary>
    private List<ToDoSyntax> mGeneratedTodos = [];

    /// <summary>
    /// Create a syntax from a block of tokens.
    /// </summary>
    /// <param name="tokens">The block of tokens from which to create the syntax.</param>
    /// <param name="parentSyntaxType">The type of the parent syntax (optional).</param>
    /// <param name="throwIfNotFound">Should we throw an exception if we can't create a syntax?</param>
    /// <returns>The resulting syntax.</returns>
    public Torrovio.RASL.Syntax.Syntax? CreateSyntax(TokenBlock tokens, Type parentSyntaxType, bool throwIfNotFound = true)
    {
        // A null block is rejected before creator discovery runs.
        if (tokens == null)
        {
            throw new ArgumentNullException(nameof(tokens));
        }

        // An empty block throws rather than returning null, even when throwIfNotFound is false;
        // CreateSyntaxList trims and skips empty blocks before calling here.
        if (!tokens.Any())
        {
            throw new ArgumentException("Tokens cannot be empty", nameof(tokens));
        }

        // Discover the syntax creators the first time they are needed, ordered by priority
        if (mSyntaxCreators == null)
        {
            // The provider is only consulted on the first call; later calls on this instance reuse
            // the cached, ordered sequence.
            var serviceDiscovery = mDIProvider.GetInstance<IServiceDiscovery>();
            // OrderBy sorts by the enum's numeric value, so creators marked Priority come first,
            // then High, Medium, Low and None.
            mSyntaxCreators = serviceDiscovery.GetServices<ISyntaxCreator>(GetType().Assembly.GetName().Name, true).OrderBy(c => c.Priority);
        }

        // This is a gross hack but it's definitely possible to have identifiers that are in the list of keywords in
        // the parameter list for a method invocation caused by us being permissive in the tokenizer to allow keywords
        // as identifiers.  Because we're replacing some assumptions in the parser in the future with a statement
        // reducer we can be more permissive in our tokenizer until we have a more robust solution.
        if (parentSyntaxType == typeof(AssignmentSyntax) || parentSyntaxType == typeof(ParameterListSyntax))
        {
            // Check if this is match the pattern for a nested method invocation that starts with a keyword
            if (tokens.Count == 4 &&
                tokens[1].TokenType == TokenType.OpenBracket &&
                tokens[3].TokenType == TokenType.CloseBracket)
            {
                // The check counts every token in the block, trivia included, so it fires only on
                // exactly four tokens shaped as any token, '[', keyword, ']'; the keyword inside
                // the brackets is then retyped.
                if (tokens[2].IsKeyword)
                {
                    // These writes change the Token objects themselves, so the retyping stays
                    // visible in the caller's blocks and in any later pass over the same tokens.
                    tokens[2].IsKeyword = false;
                    tokens[2].TokenType = TokenType.Identifier;
                    tokens[2].Keyword = Keyword.None;
                }
            }
        }

        // Yet another hack. There are cases where a method name starts with a number and we need to determine if it's a method name or a numeric literal.
        var firstToken = tokens.NonTrivia.FirstOrDefault();
        // Trivia is skipped when choosing the first and second tokens. A NumericLiteral directly
        // followed by '(' is retyped to Identifier, so creators see a call on a name rather than a
        // number followed by a parenthesis.
        if (firstToken != null && firstToken.TokenType == TokenType.NumericLiteral)
        {
            var secondToken = tokens.NonTrivia.Skip(1).FirstOrDefault();
            if (secondToken != null && secondToken.TokenType == TokenType.OpenParenthesis)
            {
                // Convert it to an Identifier since it's clearly a method name
                firstToken.TokenType = TokenType.Identifier;
            }
        }
        else if (firstToken != null && firstToken.IsKeyword && parentSyntaxType == typeof(AutomationSyntax))
        {
            // This applies to top-level statements only: when a keyword is followed by a
            // NumericLiteral, that literal is retyped to Identifier, so the pair reads as a
            // keyword plus a name.
            var secondToken = tokens.NonTrivia.Skip(1).FirstOrDefault();
            if (secondToken != null && secondToken.TokenType == TokenType.NumericLiteral)
            {
                // This is a keyword method and should be in the Assignment or ParameterList path, but not so we convert it to an Identifier
                secondToken.TokenType = TokenType.Identifier;
            }
        }

        // Try to find a syntax creator that can create the syntax for the given tokens.
        foreach (ISyntaxCreator syntaxCreator in mSyntaxCreators)
        {
            // The first creator that returns true wins, so a creator earlier in the priority order
            // shadows any later one that would also accept these tokens.
            if (syntaxCreator.TryCreateSyntax(tokens, parentSyntaxType, out Torrovio.RASL.Syntax.Syntax? syntax))
            {
                // Found a syntax creator that can create the syntax.
                return syntax;
            }
        }

        // Couldn't find a syntax creator that can create the syntax.
        if (throwIfNotFound)
        {
            // Throw an exception if we can't find a syntax creator.
            throw new ApplicationException($"No syntax creator found for the given tokens: {tokens}\nParent Syntax Type: {parentSyntaxType}");
        }
        else
        {
            return null;
        }
    }

    /// <summary>
    /// Creates a list of syntaxes from the given tokens.
    /// </summary>
    /// <param name="tokens">The tokens.</param>
    /// <param name="parentSyntaxType">Type of the parent syntax.</param>
    /// <returns>A list of created syntaxes.</returns>
    public IEnumerable<Torrovio.RASL.Syntax.Syntax> CreateSyntaxList(TokenBlock tokens, Type parentSyntaxType)
    {
        // Reject null token lists and hand back an empty result for empty ones
        if (tokens == null)
        {
            // Unlike CreateSyntax, an empty block is not an error here.
            throw new ArgumentNullException(nameof(tokens));
        }

        if (tokens.IsEmpty())
        {
            return Array.Empty<Torrovio.RASL.Syntax.Syntax>();
        }

        // Reset the counter for invalid syntax only when parsing a new automation document
        if (parentSyntaxType == typeof(AutomationSyntax))
        {
            // Nested calls for bodies and other parents keep counting, so generated names stay
            // unique across the whole document; for example, a second failure inside a body
            // becomes InvalidSyntax2.
            mInvalidSyntaxCounter = 0;
        }

        List<Torrovio.RASL.Syntax.Syntax> syntaxes = [];

        // Initialize start and end tokens.
        var start = tokens.First();
        // Because start and end are the first and last tokens, initialTokenBlock spans the whole
        // input; every index below, including elseIndex and startingIndex, is a position in
        // initialTokenBlock.
        var end = tokens.Last();

        // Get a new TokenBlock object holding the tokens from the start token to the end token
        var initialTokenBlock = tokens.BetweenAndIncluding(start, end);
        // GetNextTokenBlock returns the next starting position through its out parameter and sets
        // it to -1 only when nothing is left, which ends the loop; an empty block ends it too.
        int startingIndex = 0;

        // Loop through the tokens splitting them into blocks of tokens that represent a single syntax
        while (startingIndex >= 0)
        {
            // Grab the next block of tokens that represent a single syntax
            TokenBlock tokenBlock = GetNextTokenBlock(initialTokenBlock, startingIndex, out startingIndex);

            if (tokenBlock == null || tokenBlock.IsEmpty())
            {
                break;
            }

            // A single statement will never start with a trivial token so we can look at the first non-trivial token
            Token firstToken = tokenBlock.NonTrivia.FirstOrDefault();

            // If we start with an If we need to check if it's an if/else construct and adjust the tokenBlock accordingly
            if (firstToken != null && firstToken.TokenType == TokenType.If)
            {
                // Search for the else token.
                var elseToken = tokens.NextNonTrivia(tokenBlock.Last(), out _);

                // Each pass takes one else branch. An else-if branch ends at its closing brace, so
                // the loop runs again to pick up a further else after it. IndexOf below relies on
                // the found token also being present in initialTokenBlock.
                while (elseToken != null && elseToken.TokenType == TokenType.Else)
                {
                    // If we found an else token then search the block of tokens after the else token block for the next syntax.
                    var elseIndex = initialTokenBlock.IndexOf(elseToken);
                    // The else block starts at the else token itself and is cut by the same rules,
                    // ending at the brace that closes its body; the out value moves startingIndex
                    // past it, so the main loop does not read the else branch a second time.
                    var elseTokenBlock = GetNextTokenBlock(initialTokenBlock, elseIndex, out startingIndex);

                    // Get the index of the last token in the if token block
                    int previousTokenIndex = initialTokenBlock.IndexOf(tokenBlock.Last());

                    // Copy all the tokens from the end of the if token block to the start of the else token block into the tokenBlock object.
                    // This copies the else token and any leading trvia.
                    for (int i = previousTokenIndex + 1; i < elseIndex; i++)
                    {
                        // Only the tokens strictly between the two blocks are copied here, keeping
                        // the original spacing. They are all trivia, because elseToken is the next
                        // non-trivia token; the else token itself arrives as the first token of
                        // elseTokenBlock.
                        tokenBlock.Append(initialTokenBlock[i]);
                    }

                    // Appent the else token block to the tokenBlock
                    tokenBlock.Append(elseTokenBlock);

                    // Look for a further else following an else-if branch
                    elseToken = tokens.NextNonTrivia(tokenBlock.Last(), out _);
                }
            }

            bool semicolonAdded = false;

            // A closing semicolon is cut off before creation so creators never see it, and
            // semicolonAdded records that it must be put back as a SemiColonToken after the syntax
            // is built. Example: 'Foo();' reaches the creators as 'Foo()'.
            if (tokenBlock.Last().TokenType == TokenType.Semicolon)
            {
                tokenBlock = tokenBlock.Before(tokenBlock.Last());
                semicolonAdded = true;
            }

            // Remove any leading or trailing trivia
            tokenBlock = tokenBlock.TrimTrivia();

            // Skip any empty lists of tokens or single semicolons (empty statements)
            if (!tokenBlock.IsEmpty())
            {
                // Try to create a syntax for the token list and its associated trivia.
                Torrovio.RASL.Syntax.Syntax? nextSyntax = null;
                try
                {
                    nextSyntax = CreateSyntax(tokenBlock, parentSyntaxType, throwIfNotFound: false /* Pass false because we don't want to throw an exception just yet. */);

                    if (nextSyntax == null)
                    {
                        // Create a TODO for the invalid syntax to handle the case where we can't create a syntax.
                        nextSyntax = CreateTodoForInvalidSyntax(tokenBlock);
                    }
                }
                catch(SyntaxException)
                {
                    // A creator that throws SyntaxException is handled like one that declined, so
                    // the statement still gets a placeholder and parsing continues.
                    nextSyntax = CreateTodoForInvalidSyntax(tokenBlock);
                }

                // If we still don't have a syntax, throw an exception.
                if (nextSyntax == null)
                {
                    throw new SyntaxException("Syntax not created", tokenBlock.First().Index);
                }

                syntaxes.Add(nextSyntax);

                if (semicolonAdded)
                {
                    // A node takes the semicolon as its last part, so the semicolon stays attached
                    // to that statement; a non-node syntax gets it as a separate entry that
                    // follows it in the list.
                    if (nextSyntax is SyntaxNode syntaxNode)
                    {
                        syntaxNode.SyntaxParts.Add(new SemiColonToken());
                    }
                    else
                    {
                        syntaxes.Add(new SemiColonToken());
                    }
                }
            }
        }

        // If this is an automation syntax and we have generated todos, add them to the syntax list
        // This ensures that the todos appear at the end of the automation
        if (parentSyntaxType == typeof(AutomationSyntax) && mGeneratedTodos.Count > 0)
        {
            foreach (var todo in mGeneratedTodos)
            {
                syntaxes.Add(todo);
            }
            mGeneratedTodos.Clear();
        }

        return syntaxes;
    }

    /// <summary>
    /// Reads one statement-sized block from tokens, starting at startingIndex. The block ends at
    /// the first of these: a non-trivia token after a block that began with trivia; the end of a
    /// comment block at depth zero with no assignment seen; a closing brace that empties the stack;
    /// a semicolon at depth zero; or the end of the tokens. nextIndex is the position after the
    /// block, or -1 when nothing was read.
    /// </summary>
    public TokenBlock GetNextTokenBlock(TokenBlock tokens, int startingIndex, out int nextIndex)
    {
        if (tokens == null)
        {
            throw new ArgumentNullException(nameof(tokens));
        }

        // Holds each open brace, parenthesis and bracket not yet closed; its count is the nesting
        // depth used by every stop rule.
        var unclosedSyntaxes = new Stack<Token>();
        var block = new List<Token>();
        var index = startingIndex;
        // Set only when the very first token is trivia, which makes this call return just the
        // leading trivia.
        bool leadingTriviaRead = false;
        bool inCommentBlock = false;
        // Records an '=' at depth zero; it only changes whether a closed comment block ends the
        // block.
        bool assignmentEncountered = false;

        // Look through all tokens within the token list
        while (index < tokens.Count)
        {
            var token = tokens[index];

            // Check that we don't have any trivia other than the first token.  If we do, it's a block of tokens only by partial syntax.
            if (!token.IsTrivia & leadingTriviaRead)
            {
                // The current token has not been added yet, so the returned block holds only the
                // leading trivia and nextIndex points at this token. Example: for [t, Foo, '(',
                // ')'] with t as trivia, reading from index 0 returns [t] with nextIndex 1, and
                // CreateSyntaxList trims that block to empty and skips it.
                nextIndex = index;
                return new TokenBlock(block);
            }

            // Add the token to the block.  Comment tokens are just like any other token at this point.
            // They could be actual Torrovio comments or free floating comments.
            block.Add(token);

            // Handle comment blocks first.  They are like syntax blocks that contain other syntax blocks.
            // If we're in a comment block, we can capture all the tokens until we reach the end of the comment block.
            if (token.IsTrivia)
            {
                // If this is the first token, we don't have any leading trivia yet, so we mark it as read.
                if (block.Count == 1)
                {
                    // This is the first token, so we don't have any leading trivia yet.
                    leadingTriviaRead = true;
                }
                // Trivia never changes nesting, so it is taken and skipped before any of the
                // checks below.
                index++;
                continue;
            }

            if (token.TokenType == TokenType.BeginCommentBlock)
            {
                // If we start with a Comment block then all other tokens until the comment block is closed.
                inCommentBlock = true;
                // Everything up to the matching EndCommentBlock is collected without being
                // inspected.
                index++;
                continue;
            }

            if (token.TokenType == TokenType.EndCommentBlock)
            {
                if (inCommentBlock)
                {
                    inCommentBlock = false;
                    // A comment block closed at depth zero with no '=' before it is returned as a
                    // block of its own; otherwise reading continues and the comment stays in the
                    // same block as the tokens around it.
                    if (unclosedSyntaxes.Count == 0 && !assignmentEncountered)
                    {
                        // If we didn't encounter an assignment we can return the current block.
                        // If we do encounter an assignment we know that the assignment is immediately after the comment block.
                        // If we don't encounter an assignment we can carry on reading the next syntax/block.
                        index++;
                        // Index is advanced first so that nextIndex points past the
                        // EndCommentBlock.
                        nextIndex = index;
                        return new TokenBlock(block);
                    }

                    // If we encounter any unclosed syntaxes, we need to keep reading until we close all of them.
                    else
                    {
                        index++;
                        continue;
                    }
                }
                else
                {
                    throw new SyntaxException("Unexpected EndCommentBlock without matching BeginCommentBlock", token.Index);
                }
            }
            if (inCommentBlock)
            {
                // If we're in a comment block, just continue to the next token.
                index++;
                continue;
            }

            // Now we are only dealing with actual tokens that are part of the syntax.

            // Set the encountered assignment symbol if we encounter it
            if (token.TokenType == TokenType.Assign && unclosedSyntaxes.Count == 0)
            {
                // Assignments inside brackets, parentheses or braces do not count.
                assignmentEncountered = true;
            }

            // Check if this closes an uncountered open syntax
            if (IsCloseBody(token))
            {
                // A stray '}' with nothing open is an error rather than an empty statement.
                if (unclosedSyntaxes.Count == 0)
                {
                    // If we have no unclosed syntaxes, we have a problem.
                    throw new SyntaxException("Closing token with no matching open token", token.Index);
                }
                else if (unclosedSyntaxes.Pop() != null && unclosedSyntaxes.Count == 0)
                {
                    // Closed a single syntax
                    index++;
                    // The closing brace is kept in the block and index moves past it, so nextIndex
                    // is the token after it. A nested brace that leaves the stack non-empty does
                    // not stop reading; for example, 'if (x) { { } }' ends at the final brace.
                    break;
                }
            }
            else if (IsOpenBody(token))
            {
                // Keep track of unclosed syntaxes so we don't stop too early
                unclosedSyntaxes.Push(token);
            }

            // Check for unbalanced parentheses and brackets
            if (token.TokenType == TokenType.OpenParenthesis || token.TokenType == TokenType.OpenBracket)
            {
                // Parentheses and brackets share the stack with braces, so a '}' can only end the
                // block once every earlier '(' and '[' is closed.
                unclosedSyntaxes.Push(token);
            }
            else if (token.TokenType == TokenType.CloseParenthesis || token.TokenType == TokenType.CloseBracket)
            {
                if (unclosedSyntaxes.Count > 0)
                {
                    var lastOpen = unclosedSyntaxes.Peek();
                    // A closer pops only when the top of the stack is its own opener; a mismatched
                    // ')' or ']' leaves the stack as it is, which later surfaces as the
                    // end-of-file error.
                    if ((token.TokenType == TokenType.CloseParenthesis && lastOpen.TokenType == TokenType.OpenParenthesis) ||
                        (token.TokenType == TokenType.CloseBracket && lastOpen.TokenType == TokenType.OpenBracket))
                    {
                        unclosedSyntaxes.Pop();
                    }
                }
            }

            // Semicolons aren't required at the end of a syntax but if we have one we can assume the syntax is complete.
            if (token.TokenType == TokenType.Semicolon && unclosedSyntaxes.Count == 0)
            {
                // Semicolon at the end of a syntax
                index++;
                // The semicolon is kept as the last token of the block; CreateSyntaxList relies on
                // that to strip it and re-add it as a SemiColonToken.
                break;
            }

            index++;
        }

        // Check for any unclosed syntaxes at the end of the token list.
        if (unclosedSyntaxes.Count > 0)
        {
            // Reached only by running out of tokens; the error position is the last token of the
            // whole input, not of the block.
            throw new SyntaxException("Unexpected end of file", tokens.Last().Index);
        }

        // Check for comment block being closed at the end of the token list.
        if (inCommentBlock)
        {
            throw new SyntaxException("Unexpected end of file - comment block not closed", tokens.Last().Index);
        }

        if (block.Count == 0)
        {
            // If we didn't find any tokens, we need to return an empty list.
            nextIndex = -1;
            // A null block with nextIndex -1 is the signal CreateSyntaxList checks to end its
            // loop; this happens when startingIndex is already at or past the end.
            return null!;
        }
        else
        {
            // Return the tokens in the block.
            nextIndex = index;
            // Reached when the tokens ran out while reading; nextIndex equals tokens.Count, so the
            // following call returns null and -1.
            return new TokenBlock(block);
        }
    }

    private Torrovio.RASL.Syntax.Syntax CreateTodoForInvalidSyntax(TokenBlock tokens)
    {
        mInvalidSyntaxCounter++;
        var name = mInvalidSyntaxCounter > 1 ? $"InvalidSyntax{mInvalidSyntaxCounter}" : "InvalidSyntax";
        var rawText = tokens.ToString().Trim();

        // Texts longer than 100 characters are cut to 97 characters plus '...', exactly 100 in
        // all; a 150-character statement keeps only its first 97.
        if (rawText.Length > 100)
        {
            rawText = rawText[..97] + "...";
        }

        var todoIdentifier = new IdentifierSyntax(name);
        var todoParamList = new ParameterListDeclarationSyntax();
        var todoAssignments = new InitializerSyntax();
        var todoDescription = rawText;
        var todoDescriptionAssignment = new AssignmentSyntax("Description", new StringLiteralSyntax(todoDescription));

        todoAssignments.AddAssignment(todoDescriptionAssignment);

        ToDoSyntax todoSyntax = new ToDoSyntax(todoIdentifier, todoParamList, todoAssignments);

        // Kept until the top-level CreateSyntaxList call appends it; the returned invocation goes
        // into the statement list right away.
        mGeneratedTodos.Add(todoSyntax);

        // Invoke the generated TODO in place of the invalid syntax
        return new MethodInvokeSyntax(name);
    }

    private bool IsOpenBody(Token token)
    {
        // Only braces open a body for the depth rules; parentheses and brackets are tracked by the
        // separate checks in GetNextTokenBlock.
        return token.TokenType == TokenType.OpenBrace;
    }

    private bool IsCloseBody(Token token)
    {
        return token.TokenType == TokenType.CloseBrace;
    }
}
