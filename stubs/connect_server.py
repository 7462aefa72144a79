#!/usr/bin/env python3
"""Stand-in for the game's connect server: accepts TCP connections on 127.0.0.1:44405 and closes them."""
import socket

with socket.create_server(("127.0.0.1", 44405)) as server:
    while True:
        server.accept()[0].close()
