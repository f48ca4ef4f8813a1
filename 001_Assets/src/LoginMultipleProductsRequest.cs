/*
 * Groups several login requests of one type into a single array payload.
 */
using UnityEngine;

    public class LoginMultipleProductsRequest<T>where T : LoginRequest
    {
        public T[] loginRequest;

        public LoginMultipleProductsRequest(params T[] loginRequest)
        {
            this.loginRequest = loginRequest;
        }
    }
