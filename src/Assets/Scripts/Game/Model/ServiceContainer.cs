// The game's service container is .NET's own (AddService(Type, object), GetService returning null when absent).
global using ServiceContainer = System.ComponentModel.Design.ServiceContainer;
