/*
 * A command of the in-game console: takes the words typed after the command name and returns the
 * text the console prints.
 */
public delegate string ConsoleCommandCallback(string[] args);
