/*
 * Declares the Autopilot conversation surface. The user can be asked for text, for one or several
 * choices, or for a yes/no confirmation. Responses can be added, shown, updated and removed, and
 * suggestions, buttons, hosted controls and a busy indicator can be displayed. AddResponse and
 * ShowResponse return AutopilotResponse handles, which UpdateResponse, RemoveResponse and the
 * two-argument AddResponse take back, so a caller must keep the handle to change a response later.
 */
using System;
using System.Collections.Generic;
using Torrovio.Design.Models;

namespace Torrovio.Design.Services;

/// <summary>
/// Used by automations to get user input via an external dialog box
/// </summary>
public interface IAutopilotUIService
{
    /// <summary>
    /// The answer comes back as the return value, so the caller has it when the call ends;
    /// CancelUserInput is the separate call for withdrawing the request.
    /// </summary>
    string GetUserInput(string question);

    void CancelUserInput();

    void EnableUserInput();

    void EnableUserInput(string prompt);
    /// <summary>
    /// Runs the prompt raising the prompt changed event to
    /// notify any interested parties of an update to the system prompt.
    /// </summary>
    void SetUserPrompt(string prompt);
    /// <summary>
    /// This method will show a prompt with a number of choices to the user. This method
    /// is designed to allow for more generic objects to be provided as options and for
    /// the return type T.
    /// </summary>
    T GetUserChoice<T>(string question, IEnumerable<T> choices, Func<T, string> displayFunction);

    /// <summary>
    /// This method will show a prompt with a number of string choices to the user.
    /// </summary>
    /// <param name="question">The text that will be shown to the user</param>
    /// <param name="choices">A variadic list of strings that will be presented to the user as potential choices.</param>
    int GetUserChoice(string question, params string[] choices);

    /// <summary>
    /// This method will show a prompt with a number of string choices to the user.
    /// </summary>
    /// <param name="question">The text that will be shown to the user</param>
    /// <param name="steps">Steps run for the current active Autopilot plan.</param>
    /// <param name="choices">A variadic list of strings that will be presented to the user as potential choices.</param>
    int GetUserChoice(string question, IEnumerable<VerifyAutomationStep> steps, string[] choices);

    /// <summary>
    /// This method will show a prompt with a number of string choices to the user.
    /// </summary>
    /// <param name="question">The text that will be shown to the user</param>
    /// <param name="steps">Steps run for the current active Autopilot plan.</param>
    /// <param name="userChoiceType">Whether the loop should be broken or altered if a specific choice is selected</param>
    /// <param name="choices">A variadic list of strings that will be presented to the user as potential choices.</param>
    int GetUserChoice(string question, IEnumerable<VerifyAutomationStep> steps, UserChoiceType userChoiceType, params string[] choices);

    /// <summary>
    /// This method will show a prompt with a number of string choices to the user.
    /// </summary>
    /// <param name="question">The text that will be shown to the user</param>
    /// <param name="steps">Steps run for the current active Autopilot plan.</param>
    /// <param name="choiceNames">A list of string identifiers of the choices shown to the user</param>
    /// <param name="userChoiceType">Whether the loop should be broken or altered if a specific choice is selected</param>
    /// <param name="choices">A variadic list of strings that will be presented to the user as potential choices.</param>
    int GetUserChoice(string question, IEnumerable<VerifyAutomationStep> steps, IEnumerable<string> choiceNames, UserChoiceType userChoiceType, params string[] choices);

    /// <summary>
    /// Adds the given suggestions to the suggestions shown to the user.
    /// </summary>
    /// <param name="suggestions">The suggestions to add.</param>
    void AddSuggestions(IEnumerable<IAutopilotSuggestion> suggestions);

    /// <summary>
    /// Clears what AddSuggestions added; no member here removes a single suggestion.
    /// </summary>
    void ClearSuggestions();

    /// <summary>
    /// The returned AutopilotResponse is the handle that the update, removal and append calls below
    /// expect.
    /// </summary>
    AutopilotResponse AddResponse(string response);
    /// <summary>
    /// Same as the one-argument overload, with a sender string added.
    /// </summary>
    AutopilotResponse AddResponse(string sender, string response);

    /// <summary>
    /// This method will add an AI response to the response list with references.
    /// </summary>
    /// <param name="response">The response to add to the response list.</param>
    /// <param name="references">The referenced documents for the response.</param>
    AutopilotResponse AddResponse(string response, IEnumerable<BuddyResponseReferenceModel> references);

    /// <summary>
    /// Adds a response to the last response based on <see cref="AutopilotResponseTypes"/>
    /// </summary>
    void AddResponse(AutopilotResponse response, string message);

    /// <summary>
    /// Also returns an AutopilotResponse, usable with the same update and removal calls as one
    /// returned by AddResponse.
    /// </summary>
    AutopilotResponse ShowResponse(string response);

    /// <summary>
    /// Removes the given <see cref="AutopilotResponse"/> and its corresponding UI elements (if any) from view.
    /// </summary>
    /// <remarks>
    /// USAGE NOTE: The list of binding entities relies upon the uniqueness of the events bound to each system response.
    /// Be aware that given the current designs where a response can be removed at any time, you should never delete or modify
    /// the given response object.
    /// 
    /// In these cases, you should either call a overload to the existing AddResponse or otherwise create a new response and call into AddResponse.
    /// </remarks>
    /// <param name="response">The response to delete information about.</param>
    void RemoveResponse(AutopilotResponse response);

    /// <summary>
    /// Removes the last response, including the client's end.
    /// </summary>
    void DeleteLastResponse();

    /// <summary>
    /// Checks the type of the response to see how it should be handled and updated
    /// </summary>
    void UpdateResponse(AutopilotResponse response, string message);

    /// <summary>
    /// Takes the same UserChoiceType and steps as GetUserChoice, but the captions come as a
    /// sequence and the method returns nothing, so the chosen button is not reported through this
    /// call.
    /// </summary>
    void AddButtons(string sender, string message, UserChoiceType userChoiceType, IEnumerable<string> buttonCaptions, IEnumerable<VerifyAutomationStep> steps);
    /// <summary>
    /// Adds a buttonSelectedCaptions sequence next to buttonCaptions; the other arguments match the
    /// overload above.
    /// </summary>
    void AddButtons(string sender, string message, UserChoiceType userChoiceType, IEnumerable<string> buttonCaptions, IEnumerable<string> buttonSelectedCaptions, IEnumerable<VerifyAutomationStep> steps);

    /// <summary>
    /// This method will close the active control (if any) and show the given control given the type and arguments.
    /// </summary>
    void AddControl<T>(Object arguments = null);

    /// <summary>
    /// Opens the buddy control and requests user confirmation for a given question
    /// </summary>
    /// <param name="question">The question to open the buddy control with</param>
    bool GetConfirmation(string question);

    /// <summary>
    /// ClearIndicator is the matching call that removes what this shows.
    /// </summary>
    void ShowIndicator(string message);
    
    void ClearIndicator();

    /// <summary>
    /// These return read-only lists, unlike the single result of GetUserChoice. They give ints for
    /// SelectionChoice inputs, T values for SelectionChoice&lt;T&gt; inputs, and SelectionChoice
    /// objects for a SelectionChoices argument.
    /// </summary>
    IReadOnlyList<int> GetUserChoices(string question, IEnumerable<SelectionChoice> choices);

    IReadOnlyList<T> GetUserChoices<T>(string question, IEnumerable<SelectionChoice<T>> choices);

    IReadOnlyList<SelectionChoice> GetUserChoices(SelectionChoices selectionChoices);

    /// <summary>
    /// Takes a choice as an int, the same type that the string-based GetUserChoice overloads
    /// return.
    /// </summary>
    void ExecuteUserChoice(int choiceIndex);
}
