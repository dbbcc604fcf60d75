global using ServiceContainer = System.ComponentModel.Design.ServiceContainer;
