/*
 * Exception type that carries only a message, passed on to the base Exception.
 */
using System;

public class PokiException : Exception {
	public PokiException (string message) : base(message){
	}
}
