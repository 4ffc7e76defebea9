# sample.py - a sample script for the PythonEngine ($SUPPORTDIR\PythonScripts)
import time

# Greets someone with a note.
def greet(name:str, note:str):
    print(name, note)

# Sets a channel to a value after a delay in seconds.
def set_channel(channel:str, value:float, delay:int):
    time.sleep(delay)
    print(channel, value)
